using System;
using System.Collections.Generic;
using Core;

namespace hfLogic;

/// <summary>
/// An animation resolver that delegates to one resolver of a group, picked through a
/// shuffle bag so that no resolver comes up a second time until every other one in the
/// group has had a turn.
/// </summary>
public class AnimResolverRandom : IAnimationResolver, IEnumerable<IAnimationResolver>
{
    /// <summary>
    /// Created lazily and kept, so its size is fixed at the group size seen on first resolve.
    /// </summary>
    private ShuffleBag? _idleBag;

    private readonly Random _rnd = new();

    private IAnimationResolver[] _items = new IAnimationResolver[0];

    /// <summary>
    /// Creates a group from the animation resolvers to pick between.
    /// </summary>
    public AnimResolverRandom(params IAnimationResolver[] itemsPickedFrom)
    {
        // The caller's array is kept, not copied, and AnimationClear writes nulls into it.
        _items = itemsPickedFrom;
    }

    /// <summary>Enumerates the resolvers held by every resolver of the group.</summary>
    public IEnumerator<IAnimationResolver> GetEnumerator()
    {
        foreach (IAnimationResolver item in _items)
        {
            // Flattens one level: each member is enumerated for its own resolvers rather than
            // being returned itself.
            foreach (IAnimationResolver it in item)
            {
                yield return it;
            }
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Clears every resolver of the group and empties the group.
    /// </summary>
    public void AnimationClear()
    {
        if (_items != null)
        {
            for (int i = 0; i < _items.Length; i++)
            {
                _items[i].AnimationClear();
                // Nulls each entry after clearing it, before the array is replaced with an empty
                // one.
                _items[i] = null!;
            }
            // The bag is not reset here, so it keeps its old size for any later group.
            _items = new IAnimationResolver[0];
        }
    }

    /// <summary>
    /// The animation of the resolver the bag picks next; <see langword="null"/> when the group is empty.
    /// </summary>
    public virtual GO AnimationResolved
    {
        get
        {
            int length = _items.Length;
            if(length == 0)
            {
                // An empty group yields null rather than throwing.
                return null!;
            }

            // The bag is made on first use, sized to the group.
            if (_idleBag == null)
            {
                _idleBag = new ShuffleBag(length, true, _rnd);
            }

            // The index is used directly on _items, so it must be below the group size the bag was
            // made with.
            int index = _idleBag.Next();
            return _items[index].AnimationResolved;
        }
    }
}
