namespace Models.Contracts
{
    /// <summary>
    /// used e.g. in Generic DAO to avoid returning of wrong discriminator types of 
    /// unrelated functions
    /// </summary>
    public static class TypeGuard
    {
        /// <summary>
        /// True only when the instance is a T and its runtime type tag equals T's declared
        /// tag, which excludes subclasses that carry a different tag.
        /// </summary>
        public static bool DiscriminatorEquals<T>(this ContractBase contract)
        where T : ContractBase, IDiscriminated<T>
        {
            // falls auch wirklich von diesem Typ geerbt ist
            if (contract is not T)
                return false;

             // Uses the shared cache, so the tag matches the one the constructors wrote.
             return  ContractBase._cache.GetOrAdd(contract.GetType(), t  =>  
             System.Reflection.CustomAttributeExtensions.GetCustomAttribute<DiscriminatorAttribute>(t)?.Value
             ?? t.Name) == ContractBase.RegisterTypeForDatabase<T>();    

        }
    }
}
