/*
 * Extension helpers for swipe directions and collection comparison. EqualList compares two lists
 * regardless of element order by turning each into a count of occurrences per element with
 * StatisticRepetition, then comparing the two count dictionaries with EqualDictionary. Both
 * comparisons return false when either side is null and take shortcuts for the same reference and
 * for differing counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 写各种拓展方法的类
/// </summary>
public static class ExpandMethod
{
    /// <summary>
    /// 返回相反的滑动方向
    /// </summary>
    /// <param name="_sd">原SwipeDirection</param>
    /// <returns>相反的SwipeDirection</returns>
    public static SwipeDirection Inverse(this SwipeDirection _sd)
    {
        if (_sd == SwipeDirection.Up) return SwipeDirection.Down;
        if (_sd == SwipeDirection.Down) return SwipeDirection.Up;
        if (_sd == SwipeDirection.Right) return SwipeDirection.Left;
        if (_sd == SwipeDirection.Left) return SwipeDirection.Right;
        // Fixed and any other value map to Fixed.
        return SwipeDirection.Fixed;
    }

    /// <summary>
    /// 比较两个数组是否相等
    /// </summary>
    /// <typeparam name="T">任意类型</typeparam>
    /// <param name="sourceCollection">数组一</param>
    /// <param name="targetCollection">数组二</param>
    /// <returns>数组是否相等</returns>
    public static bool EqualList<T>(this IList<T> sourceCollection, IList<T> targetCollection) where T : System.IEquatable<T>
    {
        // Two null lists are not equal, since either null returns false first.
        if (null == sourceCollection || null == targetCollection) return false;
        if (sourceCollection == targetCollection) return true;
        if (sourceCollection.Count != targetCollection.Count) return false;

        // Order is ignored but duplicates count: {1,2,2} and {2,2,1} both give {1:1, 2:2} and
        // match, while {1,1,2} and {1,2,2} give {1:2, 2:1} and {1:1, 2:2} and do not.
        return EqualDictionary(StatisticRepetition(sourceCollection), StatisticRepetition(targetCollection));
    }

    /// <summary>
    /// 比较两个字典是否相等
    /// </summary>
    /// <typeparam name="TKey">任意键类型</typeparam>
    /// <typeparam name="TValue">任意值类型</typeparam>
    /// <param name="sourceDictionary">字典一</param>
    /// <param name="targetDictionary">字典二</param>
    /// <returns>是否相等</returns>
    public static bool EqualDictionary<TKey, TValue>(this Dictionary<TKey, TValue> sourceDictionary, Dictionary<TKey, TValue> targetDictionary) where TKey : System.IEquatable<TKey> where TValue : System.IEquatable<TValue>
    {
        if (null == sourceDictionary || null == targetDictionary) return false;
        if (sourceDictionary == targetDictionary) return true;
        if (sourceDictionary.Count != targetDictionary.Count) return false;

        foreach (KeyValuePair<TKey, TValue> item in sourceDictionary)
        {
            // With equal counts, finding every source key in the target means both hold the same
            // key set.
            if (!targetDictionary.ContainsKey(item.Key)) return false;
            if (!targetDictionary[item.Key].Equals(item.Value)) return false;
        }
        return true;
    }


    /// <summary>
    /// 获取各元素的重复次数，并返回字典
    /// </summary>
    /// <typeparam name="T">任意类型</typeparam>
    /// <param name="sourceCollection">元素集</param>
    /// <returns>元素集的统计情况</returns>
    static Dictionary<T, int> StatisticRepetition<T>(this IEnumerable<T> sourceCollection) where T : System.IEquatable<T>
    {
        var dictionary = new Dictionary<T, int>();

        // Adds 1 for each repeat, so the counts sum to the collection's length.
        foreach (var item in sourceCollection)
            if (dictionary.ContainsKey(item))
                dictionary[item] += 1;
            else
                dictionary.Add(item, 1);

        return dictionary;
    }

}
