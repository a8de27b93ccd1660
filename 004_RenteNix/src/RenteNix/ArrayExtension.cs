/*
 * Copies length elements of data, starting at index, into a new array that is returned to the
 * caller.
 */
using System;

namespace RenteNix
{
    public static class ArrayExtension
    {
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
