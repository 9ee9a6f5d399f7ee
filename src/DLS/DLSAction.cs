/*
 * Holds one rule of the DLS system. Each Process call rolls against a chance and then checks every
 * condition. If both pass, the action runs its calls, either at once or after a real-time delay. A
 * use counter limits how often it fires, and Process returns true when that counter reaches zero
 * to signal the action is used up. Setting and clearing flags is separate, done through
 * ProcessFlags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Utils;

namespace Pellabex.DLS{
    public class DLSAction {

        private IDLSCondition[] conditions;
        private DLSFlagSet[] flagSets;
        private string[] flagClears;
        private List<DLSCall> calls;
        /// <summary>
        /// This chance is compared with Random.value, which lies in [0, 1]. A value of 1 always
        /// passes; a value of 0 passes only when the roll is exactly 0.
        /// </summary>
        private float random;
        private int times;
        private float delay;

        private Dictionary<string, object> eventData;

        public bool ExecutedOnLastProcess{ get; private set; }
        
        public DLSAction(IDLSCondition[] conditions, DLSFlagSet[] flagSets, string[] flagClears, List<DLSCall> calls, float random, int times, float delay){
            this.conditions = conditions;
            this.flagSets = flagSets;
            this.flagClears = flagClears;
            this.calls = calls;
            this.random = random;
            this.times = times;
            this.delay = delay;
        }

        /// <summary>
        /// eventData is kept in a field because delayed calls read it later. A pending delayed
        /// call keeps the data of the Process that started it.
        /// </summary>
        public bool Process(Dictionary<string, object> eventData){
            this.eventData = eventData;
			// The roll comes first, so conditions are checked only when it passes.
			// ExecutedOnLastProcess records whether this call fired.
			if((random >= Random.value) && CheckConditions()){
				// Example: times 2 fires, becomes 1, and returns false; the next firing makes it 0
				// and returns true. A start of 0 returns true after the first firing, and a
				// negative value never reaches 0, so it never returns true.
				if(times > 0){
					times--;
				}
                Execute();
                ExecutedOnLastProcess = true;
				if(times == 0){
                    if(DLSManager.LogEnabled){
                        Debug.Log("DLSAction.Process action times consumed, action will be removed");
                    }
					return true;
				}
			}else{
                ExecutedOnLastProcess = false;
            }
			return false;
		}

        /// <summary>
        /// Sets run before clears, so a flag named in both lists is cleared last.
        /// </summary>
        public void ProcessFlags(){
            SetFlags();
            ClearFlags();
        }

        /// <summary>
        /// A null array counts as no conditions and passes. The first failing condition ends the
        /// check.
        /// </summary>
        private bool CheckConditions(){
            if(conditions != null){
                for(int i = 0, iMax = conditions.Length; i < iMax; i++){
                    if(!conditions[i].Check(eventData)){
                        return false;
                    }
                }
            }
            return true;
        }

        private void Execute(){
            Call();
        }
		private void SetFlags(){
            if(flagSets != null){
                for(int i = 0, iMax = flagSets.Length; i < iMax; i++){
					flagSets[i].Set();
                }
            }
        }

        private void ClearFlags(){
            if(flagClears != null){
                for(int i = 0, iMax = flagClears.Length; i < iMax; i++){
                    if(DLSManager.LogEnabled){
                        Debug.Log(string.Format("DLSAction.ClearFlags clearing flag: {0}", flagClears[i]));
                    }
					DLSManager.ClearFlag(flagClears[i]);
				}
			}
		}

        private void Call(){
            // Only a delay of exactly zero runs the calls inside Process. Any other value
            // schedules them on the persistent coroutine runner.
            if(delay == 0f){
                InternalCall();
            }else{
                PersistentSingleton<CoroutineManager>.Instance.ExternalStartCoroutine(DelayedCall(delay));
            }
        }

		private IEnumerator DelayedCall(float delay){
            Dictionary<string, object> data = eventData;
            yield return WaitForRealTime(delay);
            // Restoring the captured dictionary matters because a later Process may have replaced
            // the field during the wait.
            eventData = data;
            InternalCall();
		}

        private IEnumerator WaitForRealTime(float delay){
            while (true) {
                // realtimeSinceStartup ignores Time.timeScale, so the delay holds while the game
                // is paused. The outer loop always breaks after one pass.
                float pauseEndTime = Time.realtimeSinceStartup + delay;
                while (Time.realtimeSinceStartup < pauseEndTime)
                {
                    yield return 0;
                }
                break;
            }
        }

        private void InternalCall(){
            if(calls != null){
                for(int i = 0, iMax = calls.Count; i < iMax; i++){
                    calls[i].Call(eventData);
                }
            }
        }
    }
}
