namespace CommonTools
{
    /// <summary>
    /// Class that handle a condition for a transition
    /// </summary>
    class Condition
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        /// <summary>
        /// Gets the next screen associated.
        /// </summary>
        /// <value>The next screen.</value>
        public Screen NextScreen { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.Condition"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="value">Value.</param>
        /// <param name="nextScreen">Moving to next screen.</param>
        public Condition (string id, string value, Screen nextScreen)
        {
            // Transition.GetCondition matches Id and Value by exact, case-sensitive string
            // equality, and GetFollowingScreen returns NextScreen unchanged, so a null here looks
            // the same as no match.
            Id = id;
            Value = value;
            NextScreen = nextScreen;
        }
    }
}
