using System;
using System.Collections.Generic;
using Core;
using Core.Web;

namespace hfLogic;


/// <summary>
/// Selects between two animation resolvers by a test made each time an animation is
/// fetched — one while <see cref="IsWinning"/> says so, or while no test is set, the other
/// otherwise.
/// </summary>
public class AnimResolverWinLose : IAnimationResolver, IEnumerable<IAnimationResolver>
{
    private readonly IAnimationResolver _winning;
    private readonly IAnimationResolver _losing;

    /// <summary>
    /// The test that picks between the two animations — true for the winning one, false
    /// for the losing one.
    /// </summary>
    public static Func<bool>? IsWinning { get; set; } = null;

    public AnimResolverWinLose(IAnimationResolver winning, IAnimationResolver losing)
    {
        _winning = winning;
        _losing = losing;
    }

    /// <summary>
    /// Clears both resolvers.
    /// </summary>
    public void AnimationClear()
    {
        _winning.AnimationClear();
        _losing.AnimationClear();
    }

    public IEnumerator<IAnimationResolver> GetEnumerator()
    {
        // Yields every winning resolver before any losing one.
        foreach (IAnimationResolver item in _winning)
        {
            yield return item;
        }
        foreach (IAnimationResolver item in _losing)
        {
            yield return item;
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Fetches the animation that fits where things stand right now.
    /// </summary>
    public GO AnimationResolved
    {
        get
        {
            // With no test set, the winning resolver is used.
            bool winning = IsWinning?.Invoke() ?? true;

            if (winning)
            {
                return _winning.AnimationResolved;
            }
            else
            {
                return _losing.AnimationResolved;
            }
        }
    }
}
