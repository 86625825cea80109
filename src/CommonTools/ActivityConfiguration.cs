using System.Collections.Generic;

namespace CommonTools
{
    /// <summary>
    /// This class is used to store parameters for one android activity
    /// </summary>
    class ActivityConfiguration
    {
        /// <summary>
        /// The store
        /// </summary>
        private Dictionary<string, string> m_params;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityConfiguration"/> class.
        /// </summary>
        public ActivityConfiguration ()
        {
            // Keys are compared case-sensitively with the default string comparer, so "Name" and
            // "name" are separate params.
            m_params = new Dictionary<string, string>();
        }

        /// <summary>
        /// Adds the param.
        /// </summary>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="paramValue">The param value.</param>
        public void AddParam (string paramName, string paramValue)
        {
            // Dictionary.Add throws ArgumentException if the name is already present and
            // ArgumentNullException for a null name, so each param can be added only once.
            m_params.Add (paramName, paramValue);
        }

        /// <summary>
        /// Gets the param.
        /// </summary>
        /// <returns>The param.</returns>
        /// <param name="paramName">Name of the param.</param>
        public string GetParam (string paramName)
        {
            // A missing name yields null instead of throwing; a null name still throws from
            // ContainsKey.
            if (m_params.ContainsKey (paramName))
            {
                return m_params [paramName];
            }

            return null;
        }

        /// <summary>
        /// Releases all resources used by this <see cref="CommonTools.ActivityConfiguration"/> object.
        /// </summary>
        public void Dispose ()
        {
            // After this, every AddParam or GetParam call throws NullReferenceException.
            m_params = null;
        }
    }
}
