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
    /// The async overloads catch every exception and do not rethrow it. A failing func still
    /// completes normally here.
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
        }
        finally
        {
            await WaitForStuff();
        }
    }

    /// <summary>
    /// On any exception the result is default(T), so null for reference types, and the caller
    /// cannot tell that from a real null result.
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
        }
        finally
        {
            await WaitForStuff();
        }

        return retval;
    }
}
