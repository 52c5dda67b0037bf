namespace Core;

using Microsoft.Extensions.DependencyInjection;

public class Factory
{
    private static long _IsInitalized;
    public static bool IsInitalized
    {
        // Interlocked read and exchange keep the 0/1 flag consistent across threads.
        get { return System.Threading.Interlocked.Read(ref _IsInitalized) != 0; }
        set { System.Threading.Interlocked.Exchange(ref _IsInitalized, value ? 1 : 0); }
    }

    private static IServiceProvider Provider { get; set; }

    public static void Register(Func<IServiceProvider> func)
    {
        if (func is null)
            throw new ArgumentNullException(nameof(func));

        // Only the first call gets past this. The flag is claimed before func runs, and given back
        // if func throws, so a later call can try again.
        if (System.Threading.Interlocked.CompareExchange(ref _IsInitalized, 1, 0) != 0)
            throw new InvalidOperationException("Factory is already initialized.");

        try
        {
            Provider = func();
        }
        catch
        {
            IsInitalized = false;
            throw;
        }
    }

    public static T Resolve<T>()
    {
        // Throws if no service of type T is registered.
        return Provider.GetRequiredService<T>();
    }
}

public class GlobalFactory : IFactory
{
    public virtual T Resolve<T>()
    {
        return Factory.Resolve<T>();
    }
}
