/*
 * Preloads fight cutscenes and plays them using copies of the two fighters. AddFightCutscene
 * collects ids, and Initialise clones the fighter views and starts a chain in which each id is
 * loaded asynchronously, instantiated, paused and deactivated, and then the next one is loaded.
 * CutscenesInitialised fires when that chain runs out. Play picks a preloaded root, assigns
 * animator controllers and decides the left/right views and mirroring, and PlayCutscene shows
 * everything a frame later. After the cutscene's first update it is paused and advanced only by
 * UpdateAll. OnCutsceneFinished hides it again, and FinalizeAll destroys every preloaded root and
 * fighter copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CinemaDirector;
using Pellabex.Assets;
using Pellabex.Audio;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;
using UnityEngine;

namespace Pellabex.Quaneno.Director
{
    public class CutsceneController : MonoBehaviour
    {
        #region Delegates
        public delegate void CutsceneStartEventHandler();
        public delegate void CutsceneEndEventHandler();
        public delegate void CutscenesInitialisedEventHandler();
        #endregion

        #region Events
        public event CutsceneStartEventHandler CutsceneStart;
        public event CutsceneEndEventHandler CutsceneEnd;
        public event CutscenesInitialisedEventHandler CutscenesInitialised;
        #endregion

        /// <summary>
        /// Ids registered by AddFightCutscene, each stored once. The list is kept after loading,
        /// and CreateCutscene consumes a copy of it.
        /// </summary>
        private readonly List<string> cutsceneToLoad = new List<string>();
        /// <summary>
        /// Maps each id to its instantiated, deactivated root. Dictionary.Add throws on a repeated
        /// key, so an id must not be prepared twice unless FinalizeAll or ClearCutscenes runs in
        /// between.
        /// </summary>
        private readonly Dictionary<string, CutsceneRoot> fightCutsceneRoots = new Dictionary<string, CutsceneRoot>();
        private List<string> pendingCutsceneToLoad = new List<string>();

        private Cutscene activeCutscene;
        private CutsceneRoot activeCutsceneRoot;

        private RuntimeAnimatorController oldController;

        /// <summary>
        /// A value of -1 means no volume has been captured yet; ResetPitch(false) restores volumes
        /// only when both values are 0 or more.
        /// </summary>
        private float startBGVolume = -1;
        private float startStressVolume = -1;

        /// <summary>
        /// The pitch that the tweened reset in ResetPitch starts from before it rises to 1.
        /// </summary>
        private float lowPitch = 0.3f;

        public CinematicFighterView OpponentFighterView
        {
            get; private set;
        }
        public CinematicFighterView UserFighterView
        {
            get; private set;
        }
        public CinematicFighterView LeftView
        {
            get; private set;
        }
        public CinematicFighterView RightView
        {
            get; private set;
        }

        private bool flipFighters;
        private bool mirror;
        /// <summary>
        /// This is true only between the cutscene's first update and its finish. While it is false,
        /// UpdateAll counts frames into preloadFrames instead of advancing.
        /// </summary>
        private bool updateCutscene;
        private int preloadFrames;

        public bool Active { get { return activeCutsceneRoot != null; } }

        /// <summary>
        /// This reads a field of activeCutsceneRoot, so it is only usable while Active is true.
        /// </summary>
        public Camera MainCamera { get { return activeCutsceneRoot.mainCamera; } }

        /// <summary>
        /// GoTween finds this property and the two volume properties below by the names passed to
        /// floatProp, so renaming any of them breaks the tween.
        /// </summary>
        public float CutscenePitch
        {
            get; set;
        }

        public float CutsceneBGVolume
        {
            get; set;
        }

        public float CutsceneStressVolume
        {
            get; set;
        }

        //Audio
        private GoTween pitchTween;

        /// <summary>
        /// Copying the list means loading consumes the copy and leaves cutsceneToLoad intact for a
        /// later Initialise.
        /// </summary>
        private void CreateCutscene()
        {
            pendingCutsceneToLoad.Clear();
            pendingCutsceneToLoad = new List<string>(cutsceneToLoad);

            TryLoadNextCutscene();
        }

        private void TryLoadNextCutscene()
        {
            if (pendingCutsceneToLoad.Count > 0)
            {
                var id = pendingCutsceneToLoad[0];
                // Ids are unique, so Remove takes out exactly the head entry that was just read.
                pendingCutsceneToLoad.Remove(id);

                // Only one load is in flight at a time, because PrepareCutscene calls back into
                // this method when it finishes.
                CoroutineManager.Instance.ExternalStartCoroutine(LoadNextCutscene(id));
            }
            else
            {
                if (CutscenesInitialised != null)
                {
                    CutscenesInitialised();
                }
            }
        }

        /// <summary>
        /// Raises CutscenesInitialised after three seconds of scaled time.
        /// </summary>
        private IEnumerator TestDelayedCutscenesInitialised()
        {
            yield return new WaitForSeconds(3.0f);
            if (CutscenesInitialised != null)
            {
                CutscenesInitialised();
            }
        }

        private IEnumerator LoadNextCutscene(string cutsceneId)
        {
            var results = AssetManager.GetUnityAssetAsync<GameObject>(cutsceneId);
            yield return results;

            // The asynchronous request has completed here, and its asset goes on to be
            // instantiated.
            CoroutineManager.Instance.ExternalStartCoroutine(PrepareCutscene(cutsceneId, results.asset as GameObject));
        }

        private IEnumerator PrepareCutscene(string cutsceneId, GameObject cutsceneGO)
        {
            // need to do this over two frames or Cinema Director fails to initialise correctly
            yield return new WaitForEndOfFrame();

            var instantiatedCutscene = Instantiate(cutsceneGO);

            var cutsceneRoot = instantiatedCutscene.GetComponent<CutsceneRoot>();
            // The root is placed at the origin with unit scale, whatever the prefab's own
            // transform.
            cutsceneRoot.transform.position = Vector3.zero;
            cutsceneRoot.transform.localScale = Vector3.one;
            fightCutsceneRoots.Add(cutsceneId, cutsceneRoot);

            var cutscene = cutsceneRoot.GetComponentInChildren<Cutscene>();

            //Will not update until the next frame
            yield return new WaitForEndOfFrame();

            // The cutscene is paused at time zero and deactivated, so it stays idle until Play
            // reactivates it.
            cutscene.Optimize();
            cutscene.Pause();

            cutscene.RunningTime = 0;

            cutsceneRoot.gameObject.SetActive(false);

            // Continues the chain with the next pending id, or raises CutscenesInitialised when
            // none remain.
            TryLoadNextCutscene();
        }

        /// <summary>
        /// This handler runs once per Play: it starts the fighter animations, unsubscribes itself,
        /// and pauses the cutscene so that from then on only UpdateAll moves it, through
        /// CutsceneRoot.UpdateCutscene.
        /// </summary>
        private void OnCutsceneFirstUpdate(object sender, CutsceneEventArgs e)
        {
            LeftView.Play("Attacker");
            RightView.Play("Defender");

            if (CutsceneStart != null)
            {
                CutsceneStart();
            }

            activeCutscene.CutsceneFirstUpdate -= OnCutsceneFirstUpdate;

            activeCutscene.Pause();

            updateCutscene = true;
        }

        /// <summary>
        /// CutsceneEnd is raised before anything is torn down. The root stays in
        /// fightCutsceneRoots, rewound to zero, so the same id can be played again.
        /// </summary>
        private void OnCutsceneFinished(object sender, CutsceneEventArgs e)
        {
            if (CutsceneEnd != null)
            {
                CutsceneEnd();
            }

            UserFighterView.gameObject.SetActive(false);
            OpponentFighterView.gameObject.SetActive(false);

            activeCutsceneRoot.TriggerEvent -= OnTrigger;
            activeCutsceneRoot.gameObject.SetActive(false);
            activeCutsceneRoot = null;

            activeCutscene.RunningTime = 0;
            activeCutscene.CutsceneFinished -= OnCutsceneFinished;
            activeCutscene = null;

            updateCutscene = false;
        }

        /// <summary>
        /// With a tween, pitch rises from 0.3 to 1 and both volumes rise from 0 to the captured
        /// values over 0.3 seconds. Without one, the values are set at once.
        /// </summary>
        private void ResetPitch(bool tweenToPitch = true)
        {
            ClearPitchTween();
            if (tweenToPitch)
            {
                CreatePitchTween(0,startBGVolume, 0,startStressVolume, lowPitch,1.0f, 0.3f);
            }
            else
            {
                AudioManager.SetAudioChannelPitch(AudioChannelType.Background0, 1);
                AudioManager.SetAudioChannelPitch(AudioChannelType.Background1, 1);
                if (startBGVolume >= 0 && startStressVolume >= 0)
                {
                    AudioManager.SetAudioChannelVolume(AudioChannelType.Background0, startBGVolume);
                    AudioManager.SetAudioChannelVolume(AudioChannelType.Background1, startStressVolume);
                }
            }
        }

        public void AddFightCutscene(string id)
        {
            if (cutsceneToLoad.Contains(id) == false)
            {
                cutsceneToLoad.Add(id);
            }
        }

        /// <summary>
        /// When no ids were added, this raises CutscenesInitialised and returns before the fighter
        /// copies are made, so Play needs at least one id to have been added first.
        /// </summary>
        public void Initialise(FighterView userFighterView, FighterView opponentFighterView, bool flipFighters)
        {
            this.flipFighters = flipFighters;

            if (cutsceneToLoad.Count == 0)
            {
                CutscenesInitialised?.Invoke();
                return;
            }
            CreateCutscene();

            // The copies are named Left and Right and get a CinematicFighterView; they stay hidden
            // until PlayCutscene.
            var leftFighter = Instantiate(userFighterView.gameObject);
            leftFighter.name = "Left";
            var rightFighter = Instantiate(opponentFighterView.gameObject);
            rightFighter.name = "Right";

            UserFighterView = leftFighter.AddComponent<CinematicFighterView>();
            OpponentFighterView = rightFighter.AddComponent<CinematicFighterView>();

            UserFighterView.gameObject.SetActive(false);
            OpponentFighterView.gameObject.SetActive(false);
        }


        /// <summary>
        /// The current background volumes are captured first, so that ResetPitch can restore them
        /// later.
        /// </summary>
        public void Play(string id, bool isUserFighter, Enjin.Side fighterOrientation, int frameOffset)
        {
            startBGVolume = AudioManager.GetAudioChannelVolume(AudioChannelType.Background0);
            startStressVolume = AudioManager.GetAudioChannelVolume(AudioChannelType.Background1);

            // The indexer throws KeyNotFoundException if this id has not finished preparing.
            activeCutsceneRoot = fightCutsceneRoots[id];
            activeCutsceneRoot.TriggerEvent += OnTrigger;

            activeCutscene = activeCutsceneRoot.GetComponentInChildren<Cutscene>();
            activeCutscene.CutsceneFinished += OnCutsceneFinished;
            activeCutscene.CutsceneFirstUpdate += OnCutsceneFirstUpdate;

            // The copy that ends up as LeftView gets the attacker controller and the other the defender
            // one; LeftView plays "Attacker", so the roles follow which view is on the left.
            UserFighterView.Setup(isUserFighter != flipFighters ? activeCutsceneRoot.attackerAnimationController : activeCutsceneRoot.defenderAnimationController);
            OpponentFighterView.Setup(isUserFighter != flipFighters ? activeCutsceneRoot.defenderAnimationController : activeCutsceneRoot.attackerAnimationController);

            // Example: when flipFighters is false, a Left orientation mirrors and a Right
            // orientation does not; when flipFighters is true, the reverse holds.
            if( flipFighters)
            {
                mirror = fighterOrientation == Side.Right;
            }
            else
            {
                mirror = fighterOrientation == Side.Left;
            }
            

            // Need to toggle the mirroring if the user fighter is supposed to be on the right.
            // If the cutscene controller has been told to flip the fighters, this means that the animations are
            // set up back to front, so it will always appear that the user is on the left.
            LeftView = flipFighters ? 
                        isUserFighter ? OpponentFighterView : UserFighterView :
                        isUserFighter ? UserFighterView : OpponentFighterView;
                        
            // RightView is always whichever copy LeftView is not.
            RightView = flipFighters ? 
                        isUserFighter ? UserFighterView : OpponentFighterView :
                        isUserFighter ? OpponentFighterView : UserFighterView;

            activeCutsceneRoot.AddLeftView(LeftView);
            activeCutsceneRoot.AddRightView(RightView);

            // When mirrored, the left and right rotation resets are swapped, to match the x scale
            // of -1 applied to flipObject below.
            if (!mirror)
            {
                LeftView.ResetRotationLeft();
                RightView.ResetRotationRight();
            }
            else
            {
                RightView.ResetRotationLeft();
                LeftView.ResetRotationRight();
            }

            activeCutsceneRoot.flipObject.transform.localScale = new Vector3(mirror ? -1 : 1, 1, 1);

            // frameOffset seeds the frame count that UpdateAll adds to while waiting, and the
            // first manual step then covers all of those frames.
            preloadFrames = frameOffset;
            updateCutscene = false;
            if (activeCutscene != null)
            {
                CoroutineManager.Instance.StartCoroutine(PlayCutscene());
            }
        }

        private void OnTrigger(CutsceneRoot source, TriggerMessage triggerMessage)
        {

        }

        /// <summary>
        /// The views and root are activated first, so that the animator mirroring and the camera
        /// container, which CutsceneRoot.Awake switched off, take effect before Play starts the
        /// cutscene.
        /// </summary>
        private IEnumerator PlayCutscene()
        {
            //Wait for Camera to be repositioned before showing things
            yield return null;

            UserFighterView.gameObject.SetActive(true);
            OpponentFighterView.gameObject.SetActive(true);

            activeCutsceneRoot.gameObject.SetActive(true);

            if (mirror)
            {
                UserFighterView.MirrorAnimator();
                OpponentFighterView.MirrorAnimator();
            }
            else
            {
                UserFighterView.UnmirrorAnimator();
                OpponentFighterView.UnmirrorAnimator();
            }

            activeCutsceneRoot.cameraContainer.SetActive(true);

            activeCutscene.Play();
        }

        /// <summary>
        /// The start values are applied at once, and each update then eases toward the final values
        /// with CircOut.
        /// </summary>
        private void CreatePitchTween(float bgVolInitial, float bgVolFinal, float stressVolInitial, float stressVolFinal, float pitchInitial, float pitchFinal, float duration)
        {
            CutscenePitch = pitchInitial;
            CutsceneBGVolume = bgVolInitial;
            CutsceneStressVolume = stressVolInitial;

            GoTweenConfig tweenConfig = new GoTweenConfig();
            tweenConfig.floatProp("CutscenePitch", pitchFinal, false);
            tweenConfig.floatProp("CutsceneBGVolume", bgVolFinal, false);
            tweenConfig.floatProp("CutsceneStressVolume", stressVolFinal, false);

            tweenConfig.setEaseType(GoEaseType.CircOut);

            // Update volume.
            tweenConfig.onUpdate(OnAudioTweenUpdate);

            // Tween Complete callback.
            tweenConfig.onComplete(OnAudioTweenComplete);
            pitchTween = Go.to(this, duration, tweenConfig);
        }

        /// <summary>
        /// Both channels get the same pitch, while Background0 takes the BG volume and Background1
        /// takes the stress volume.
        /// </summary>
        public void OnAudioTweenUpdate(AbstractGoTween tween)
        {
            AudioManager.SetAudioChannelPitch(AudioChannelType.Background0, CutscenePitch);
            AudioManager.SetAudioChannelPitch(AudioChannelType.Background1, CutscenePitch);
            AudioManager.SetAudioChannelVolume(AudioChannelType.Background0, CutsceneBGVolume);
            AudioManager.SetAudioChannelVolume(AudioChannelType.Background1, CutsceneStressVolume);
        }

        public void OnAudioTweenComplete(AbstractGoTween tween)
        {
            ClearPitchTween();
        }

        /// <summary>
        /// This unsubscribes from the active cutscene, destroys every preloaded root including the
        /// active one, resets audio without a tween and destroys the fighter copies. cutsceneToLoad
        /// is left as is.
        /// </summary>
        public void FinalizeAll()
        {
            if (activeCutscene != null)
            {
                activeCutscene.CutsceneFinished -= OnCutsceneFinished;
                activeCutscene.CutsceneFirstUpdate -= OnCutsceneFirstUpdate;
                activeCutscene = null;
            }

            if (activeCutsceneRoot != null)
            {
                activeCutsceneRoot.TriggerEvent -= OnTrigger;
                activeCutsceneRoot = null;
            }

            foreach (var preloadedCutscene in fightCutsceneRoots.Values)
            {
                Destroy(preloadedCutscene.gameObject);
            }
            fightCutsceneRoots.Clear();

            ResetPitch(false);

            if (UserFighterView != null)
                Destroy(UserFighterView.gameObject);

            if (OpponentFighterView != null)
                Destroy(OpponentFighterView.gameObject);
        }

        private void ClearPitchTween()
        {
            if (pitchTween != null)
            {
                pitchTween.destroy();
                pitchTween = null;
            }
        }

        public void StopAllCutscenes()
        {
            if (activeCutscene != null)
            {
                activeCutscene.Stop();
            }
        }

        /// <summary>
        /// This only forgets the roots; their GameObjects are not destroyed.
        /// </summary>
        public void ClearCutscenes()
        {
            fightCutsceneRoots.Clear();
        }

        /// <summary>
        /// Advances the cutscene only when called. Example: if preloadFrames has reached 3 when
        /// updates begin, the first step is 3/60 = 0.05 s, and every later step is 1/60 s.
        /// </summary>
        public void UpdateAll()
        {
            if (activeCutscene != null)
            {
                if (updateCutscene)
                {
                    //When game is paused, do not update the cutscene
                    if (Time.timeScale <= 0)
                        return;

                    var delta = preloadFrames > 0 ? preloadFrames * (1.0f / 60.0f) : 1.0f / 60.0f;
                    activeCutsceneRoot.UpdateCutscene(delta);

                    LeftView.UpdateAll(delta);
                    RightView.UpdateAll(delta);

                    preloadFrames = 0;
                }
                else
                {
                    preloadFrames++;
                }
            }
        }
    }
}
