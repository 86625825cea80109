using System.Collections;

namespace CommonTools
{
    /// <summary>
    /// This class manages transition from one screen to one or several others screen depending on conditions
    /// </summary>
    class Transition
    {
        /// <summary>
        /// Holds only Condition objects added through AddCondition; anything else would make the
        /// foreach cast in GetCondition throw InvalidCastException.
        /// </summary>
        private ArrayList m_Conditions;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Cleans the conditions.
        /// </summary>
        public void CleanConditions ()
        {
            m_Conditions.Clear ();
        }

        /// <summary>
        /// Adds the condition.
        /// </summary>
        /// <param name="condition">Condition.</param>
        public void AddCondition (Condition condition)
        {
            m_Conditions.Add (condition);
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <returns>The condition.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="value">Value.</param>
        public Condition GetCondition (string id, string value)
        {
            // Linear scan in insertion order; the first match wins, so a later duplicate (id,
            // value) pair is never returned.
            foreach (Condition condition in m_Conditions)
            {
                // String == is ordinal and case-sensitive; a null id or value matches only a
                // condition holding null.
                if (condition.Id == id && condition.Value == value)
                {
                    return condition;
                }
            }

            // An empty list or no match returns null.
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.Transition"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public Transition (string id)
        {
            m_Conditions = new ArrayList ();

            Id = id;
        }
    }
}
