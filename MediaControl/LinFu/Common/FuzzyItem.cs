namespace LinFu.Common
{
    /// <summary>
    /// Represents an object that contains a confidence value (id est, the value of
    /// a <see cref="IFuzzyTest"/> on a given variable).
    /// </summary>
    /// <typeparam name="T">The item stored within the <see cref="FuzzyItem{T}"/>.</typeparam>
    /// <seealso cref="IFuzzyTest"/>
    /// <seealso cref="FuzzyValue"/>
    /// <seealso cref="FuzzyRule"/>
    public class FuzzyItem<T>
    {
        private int _testCount;
        private int _matches;
        private T _item;

        /// <summary>
        /// Initializes a new instance of the <see cref="FuzzyItem{T}"/> by storing a reference 
        /// to an arbitrary object within the type.
        /// </summary>
        /// <param name="item">The object whose confidence value will be contained by the <see cref="FuzzyItem{T}"/>.</param>
        public FuzzyItem(T item)
        {
            _item = item;
        }

        /// <summary>
        /// Tests whether or not a specific property of <see cref="Item"/> 
        /// meets the conditions specified by the given 
        /// <paramref name="predicate"/> and updates the 
        /// <see cref="Confidence"/> value to reflect the test result. 
        /// </summary>
        /// <param name="predicate">The function to be executed on <see cref="Item"/>.</param>
        /// <remarks>
        /// This method is usually used by <see cref="IFuzzyTest"/> instances to measure
        /// the amount of confidence that a variable is true according to a logical predicate.
        /// </remarks>
        public void Test(System.Predicate<T> predicate)
        {
            // A null predicate is ignored entirely. It counts as neither a test nor a match, so
            // Confidence stays unchanged.
            if (predicate == null)
                return;

            if (predicate(_item))
                _matches++;

            // Every non-null test raises the count, so _matches never exceeds _testCount.
            _testCount++;
        }

        /// <summary>
        /// Resets the <see cref="Confidence"/> value within the <see cref="FuzzyItem{T}"/>.
        /// </summary>
        public void Reset()
        {
            // Both counters are cleared, so Confidence reads 0 until the next test. Item is kept.
            _testCount = 0;
            _matches = 0;
        }

        /// <summary>
        /// Gets the object that has been wrapped within the instance.
        /// </summary>
        public T Item
        {
            get { return _item; }
        }

        /// <summary>
        /// Returns the amount of confidence within the current instance.
        /// </summary>
        public double Confidence
        {
            get 
            {
                // With no tests yet this returns 0, avoiding 0.0/0.0, which would give NaN.
                if (_testCount == 0)
                    return 0;

                // This is the fraction of tests that matched, from 0 to 1. For example, 3 matches
                // in 4 tests gives 0.75.
                return (double)_matches / _testCount;
            }
        }

    }
}
