// Stand-in for the host game's API.
namespace Vintagestory.API.Util
{
    public static class ArrayExtensions
    {
        /// <summary>Whether the array holds the value.</summary>
        public static bool Contains<T>(this T[] array, T value) => System.Array.IndexOf(array, value) >= 0;
        /// <summary>Puts the elements in a random order (Fisher-Yates) drawn from rand.</summary>
        public static T[] Shuffle<T>(this T[] array, System.Random rand)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = rand.Next(i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
            return array;
        }

        /// <summary>Sets every element to the value.</summary>
        public static T[] Fill<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++) array[i] = value;
            return array;
        }

        /// <summary>A new array: the elements of array followed by those of elements.</summary>
        public static T[] Append<T>(this T[] array, T[] elements)
        {
            var result = new T[array.Length + elements.Length];
            array.CopyTo(result, 0);
            elements.CopyTo(result, array.Length);
            return result;
        }

        /// <summary>A new array: the elements of array followed by the value.</summary>
        public static T[] Append<T>(this T[] array, T value)
        {
            var result = new T[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = value;
            return result;
        }
    }
}
