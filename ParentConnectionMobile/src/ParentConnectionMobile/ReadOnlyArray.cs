using System.Collections;

namespace ParentConnectionMobile
{
	public class ReadOnlyArray<T> : IEnumerable
	{
		T[] p_array;

		public ReadOnlyArray(T[] array)
		{
			// Wraps the caller's array without copying it, so later changes the caller makes show
			// through.
			p_array = array;
		}

		/// <summary>
		/// Gets the length of the array.
		/// </summary>
		public int Length
		{
			get { return p_array.Length; }
		}

		/// <summary>
		/// Gets the element at the specified index.
		/// </summary>
		public T this[int index]
		{
			get
			{
				return p_array[index];
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the array.
		/// </summary>
		/// <returns>An enumerator that iterates through the array.</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return p_array.GetEnumerator();
		}
	}
}
