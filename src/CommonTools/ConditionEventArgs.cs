using System;
using System.Collections.Generic;

namespace CommonTools
{
    public class ConditionEventArgs : EventArgs
    {
        /// <summary>
        /// Null until the first AddExtraData.
        /// </summary>
        private Dictionary<string, object> m_extraDatas;

        /// <summary>
        /// Gets or sets the condition identifier.
        /// </summary>
        /// <value>The condition identifier.</value>
        public string ConditionId { get; set; }

        /// <summary>
        /// Gets or sets the condition value.
        /// </summary>
        /// <value>The condition value.</value>
        public string ConditionValue { get; set; }

        /// <summary>
        /// Adds the extra data.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="data">Data.</param>
        public void AddExtraData (string key, object data)
        {
            if (m_extraDatas == null)
            {
                m_extraDatas = new Dictionary<string, object> ();
            }
            // Dictionary.Add throws on a duplicate or null key, so each key can be added only once
            // until GetExtraData removes it.
            m_extraDatas.Add (key, data);
        }

        /// <summary>
        /// Gets a extra data and removes it from list
        /// Return false if list is empty (an extra data with a null value is skipped)
        /// </summary>
        /// <returns><c>true</c>, if extra data was gotten, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="data">Data.</param>
        public bool GetExtraData (out string key, out object data)
        {
            // Each successful call removes one entry, so calling in a loop drains the extras.
            // Entries with a null value stay and are never returned.
            if (m_extraDatas != null)
            {
                Dictionary<string,object>.Enumerator iter = m_extraDatas.GetEnumerator ();

                while (iter.MoveNext ())
                {
                    KeyValuePair<string, object> item = iter.Current;

                    // The order in which entries come out follows the dictionary's enumeration,
                    // not necessarily the order in which they were added.
                    if (item.Value != null)
                    {
                        key = iter.Current.Key;
                        data = iter.Current.Value;

                        // Returns right after Remove, because moving the enumerator after the
                        // dictionary changes would throw.
                        m_extraDatas.Remove (key);

                        return true;
                    }
                }
            }

            key = null;
            data = null;
            return false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonTools.ConditionEventArgs"/> class.
        /// </summary>
        /// <param name="conditionId">Condition identifier.</param>
        /// <param name="conditionValue">Condition value.</param>
        public ConditionEventArgs (string conditionId, string conditionValue)
        {
            ConditionId = conditionId;
            ConditionValue = conditionValue;
        }
    }
}
