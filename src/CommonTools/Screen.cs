using System.Collections.Generic;
using Android.Content;

namespace CommonTools
{
    /// <summary>
    /// Class that manage a screen, its id, transitions to other screens, the conditions to follow these transitions
    /// </summary>
    class Screen
    {
        /// <summary>
        /// The transitions.
        /// </summary>
        private Dictionary<string, Transition> m_Transitions;

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the activity.
        /// </summary>
        /// <value>The name of the activity.</value>
        public string ActivityName { get; set; }

        /// <summary>
        /// Gets the timeout.
        /// </summary>
        /// <value>The timeout.</value>
        public int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the intent.
        /// </summary>
        /// <value>The intent.</value>
        public Intent Intent { get; set; }

        /// <summary>
        /// Cleans the transitions.
        /// </summary>
        public void CleanTransitions ()
        {
            m_Transitions.Clear ();
        }

        /// <summary>
        /// Adds the transition.
        /// </summary>
        /// <param name="transition">Transition.</param>
        public void AddTransition (Transition transition)
        {
            // Dictionary.Add throws ArgumentException for a duplicate transition Id, so each Id
            // may be added once per screen unless CleanTransitions runs first.
            m_Transitions.Add (transition.Id, transition);
        }

        /// <summary>
        /// Gets the following screen.
        /// </summary>
        /// <returns>The following screen.</returns>
        /// <param name="transitionId">Transition identifier.</param>
        /// <param name="conditionId">Condition identifier.</param>
        /// <param name="conditionValue">Condition value.</param>
        public Screen GetFollowingScreen (string transitionId, string conditionId = "default", string conditionValue = "")
        {
            // The defaults let a plain transition be followed by registering Condition("default",
            // "", next). Null is returned for an unknown transition, for no matching condition and
            // for a null NextScreen alike.
            Transition transition = null;

            // A null transitionId throws ArgumentNullException here.
            if (m_Transitions.ContainsKey (transitionId))
            {
                transition = m_Transitions [transitionId];
            }

            if (transition != null)
            {
                Condition condition = transition.GetCondition (conditionId, conditionValue);

                if (condition != null)
                {
                    return condition.NextScreen;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.Screen"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public Screen (string id, string activityName, int timeout)
        {
            // Intent is not set here and stays null until assigned.
            m_Transitions = new Dictionary<string, Transition> ();

            Id = id;
            ActivityName = activityName;
            Timeout = timeout;
        }
    }
}
