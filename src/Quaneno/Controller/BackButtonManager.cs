/*
 * Keeps one shared registry of back-button callbacks, each with a priority. ProcessBackButton
 * invokes every callback that has the highest registered priority.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Quaneno.Controller {

    public class BackButtonManager {
        /// <summary>
        /// This list runs in parallel with priorities: index i in both lists describes one
        /// registration, so every add and remove must change both lists at the same index.
        /// </summary>
        private static List<System.Action> callbacks = new List<System.Action>();
        //Higher number === higher priority
        private static List<int> priorities = new List<int>();

        public static void ProcessBackButton() {
            if (callbacks.Count > 0) {
                // Because the search starts at -1, callbacks registered at -2 or lower never run
                // while they are the only ones registered.
                int highestPriority = -1;
                for (int q = 0; q < callbacks.Count; q++) {
                    if (priorities[q] > highestPriority) {
                        highestPriority = priorities[q];
                    } 
                }

		        for (int i = 0; i < callbacks.Count; i++) {
                    if (priorities[i] == highestPriority) {
						callbacks[i]();
					}
				}
			}
        }

		public static void Register(System.Action callback, int priority = 0) {
            if (!callbacks.Contains(callback)) {
                callbacks.Add(callback);
                priorities.Add(priority);
            }
		}

		public static void Unregister(System.Action callback) {
			if (callbacks.Contains(callback)) {
				int i = callbacks.IndexOf(callback);
				callbacks.RemoveAt(i);
                priorities.RemoveAt(i);
			}
		}
    }
}
