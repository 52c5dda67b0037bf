namespace Models.Contracts
{
    /// <summary>
    /// used e.g. in Generic DAO to avoid returning of wrong discriminator types
    /// </summary>
    public interface IDiscriminated<TSelf> where TSelf : ContractBase
    {
        // The type states its tag with its [Discriminator] attribute, read by TypeGuard.
    }
}
