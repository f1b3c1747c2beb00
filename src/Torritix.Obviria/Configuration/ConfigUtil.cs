/*
 * Compares two configuration values for equality, recursing through arrays element by element.
 */
using System;

namespace Torritix.Obviria.Configuration
{
    internal static class ConfigUtil
    {
        internal static bool CompareValues(object firstValue, object secondValue)
        {
            // Two nulls are equal and one null is unequal. Values of different runtime types, such
            // as int 1 and long 1, are always unequal.
            if (firstValue == null && secondValue == null)
            {
                return true;
            }
            if (firstValue == null || secondValue == null)
            {
                return false;
            }
            var firstValueType = firstValue.GetType();
            var secondValueType = secondValue.GetType();
            if (!firstValueType.Equals(secondValueType))
            {
                return false;
            }

            // IComparable is checked before arrays, so comparable types use CompareTo; arrays,
            // which do not implement IComparable, go to the element loop below.
            var compateble = firstValue as IComparable;
            if (compateble != null)
            {
                return (compateble.CompareTo(secondValue) == 0);
            }

            if (firstValueType.IsArray)
            {
                var firstArray = (Array)firstValue;
                var secondArray = (Array)secondValue;
                var firstLength = firstArray.Length;
                if (secondArray.Length != firstLength)
                {
                    return false;
                }
                for (var i = 0; i < firstLength; i++)
                {
                    if (!CompareValues(firstArray.GetValue(i), secondArray.GetValue(i)))
                    {
                        return false;
                    }
                }
                return true;
            }

            return firstValue.Equals(secondValue);
        }
    }
}
