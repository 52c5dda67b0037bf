namespace Models.Contracts
{
    /// <summary>
    /// used e.g. in Generic DAO to avoid returning of wrong discriminator types
    /// </summary>
    public interface IDiscriminated<TSelf> where TSelf : ContractBase
    {
        /// <summary>
        /// Each type states its tag statically, so the check can read it without an instance.
        /// </summary>
        static abstract string Discriminator { get; }
    }
}
