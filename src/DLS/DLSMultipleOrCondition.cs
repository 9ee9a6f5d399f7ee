/*
 * Checks a group of conditions as an OR: Check runs them in array order and returns true at the
 * first one that passes, without checking the rest. It returns false if none pass, including when
 * the array is empty. When DLSManager.LogEnabled is set, it logs the start and the result.
 */
using System.Collections.Generic;
using UnityEngine;
using Pellabex.DLS;


namespace Pellabex.DLS
{
    public class DLSMultipleOrCondition : IDLSCondition
    {
        private DLSCondition[] conditions;

        /// <summary>
        /// The array reference is stored as given; a null array makes Check throw at
        /// conditions.Length.
        /// </summary>
        public DLSMultipleOrCondition(DLSCondition[] conditions)
        {
            this.conditions = conditions;
        }

        public bool Check(Dictionary<string, object> eventData)
        {
            if (DLSManager.LogEnabled)
            {
                Debug.Log("DLSMultipleOrCondition.Check started checking OR condition group");
            }

            for (var i = 0; i < conditions.Length; i++)
            {
                if (conditions[i].Check(eventData))
                {
                    if (DLSManager.LogEnabled)
                    {
                        Debug.Log("DLSMultipleOrCondition.Check finished checking OR condition group, result: true");
                    }
                    return true;
                }
            }

            if (DLSManager.LogEnabled)
            {
                Debug.Log("DLSMultipleOrCondition.Check finished checking OR condition group, result: false");
            }
            return false;
        }
    }
}
