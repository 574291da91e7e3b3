using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for IEnumerable<T> and join methods.
    /// </summary>
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// LeftOuterJoin - реализация LeftOuterJoin для типов "IEnumerable<TOuter>" и "IEnumerable<TInner>"
        /// </summary>
        /// <typeparam name="TOuter"></typeparam>
        /// <typeparam name="TInner"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="outer"></param>
        /// <param name="inner"></param>
        /// <param name="outerKeySelector"></param>
        /// <param name="innerKeySelector"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        static IEnumerable<(TOuter Outer, TInner Inner)> LeftOuterJoin<TOuter, TInner, TKey>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector)
        {
            // The arguments are checked here, outside the iterator, so a null argument throws at
            // the call rather than on first enumeration.
            if (outer == null)
                throw new ArgumentNullException(nameof(outer));

            if (inner == null)
                throw new ArgumentNullException(nameof(inner));

            if (outerKeySelector == null)
                throw new ArgumentNullException(nameof(outerKeySelector));

            if (innerKeySelector == null)
                throw new ArgumentNullException(nameof(innerKeySelector));

            return LeftOuterJoinCore(outer, inner, outerKeySelector, innerKeySelector);
        }
        /// <summary>
        /// LeftOuterJoinCore
        /// </summary>
        /// <typeparam name="TOuter"></typeparam>
        /// <typeparam name="TInner"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="outer"></param>
        /// <param name="inner"></param>
        /// <param name="outerKeySelector"></param>
        /// <param name="innerKeySelector"></param>
        /// <returns></returns>
        static IEnumerable<(TOuter Outer, TInner Inner)> LeftOuterJoinCore<TOuter, TInner, TKey>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector)
        {
            // The inner sequence is read once into a lookup when enumeration starts; keys are
            // compared with the key type's default equality.
            var groupedInner = inner.ToLookup(innerKeySelector);
            foreach (var outerItem in outer)
            {
                TKey key = outerKeySelector(outerItem);
                // An outer item with N matches yields N pairs, in inner order. Example: outer key
                // 1 with inner items a and b yields (1,a) and (1,b).
                if (groupedInner.Contains(key))
                {
                    foreach (var innerItem in groupedInner[key])
                        yield return (outerItem, innerItem);
                    continue;
                }
                // An outer item with no match still yields one pair, with the default of TInner,
                // which is null for reference types.
                yield return (outerItem, default(TInner));
            }
        }
    }
}
