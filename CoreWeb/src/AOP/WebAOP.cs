namespace Core.Web.AOP;

public class WebAOP
{
    /// <summary>
    /// Exceptions are rethrown with "throw;", which keeps the original stack trace; callers see the
    /// same exception action raised.
    /// </summary>
    public static void Run(Action action)
    {
        try
        {
            action();
        }
        catch(Exception ex)
        {
            throw;
        }
    }

    public static T Run<T>(Func<T> func)
    {
        try
        {
            return func();
        }
        catch(Exception ex)
        {
            throw;
        }
    }

    public static Task WaitForStuff()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The async overloads rethrow as the sync ones do, so a failing func fails the returned task
    /// with the same exception.
    /// </summary>
    public static async Task Run(Func<Task> func)
    {
        try
        {
            await func();
        }
        catch (Exception ex)
        {
            await WaitForStuff();
            throw;
        }
        finally
        {
            await WaitForStuff();
        }
    }

    /// <summary>
    /// An exception from func is rethrown, so the caller can tell a failure from a real null
    /// result.
    /// </summary>
    public static async Task<T?> Run<T>(Func<Task<T?>> func)
    {
        T? retval = default;

        try
        {
            retval = await func();
        }
        catch (Exception ex)
        {
            await WaitForStuff();
            throw;
        }
        finally
        {
            await WaitForStuff();
        }

        return retval;
    }
}
