/*
 * Drives the block meter and the block button from a TacticRunner's block energy, and forwards
 * block start and release to GameController along with DLS events. Initialize must run before
 * StartBlocking, which reads tacticRunner without a null check. UpdateAll redraws the fills each
 * call: in predictive mode a local counter steps by one per call instead of copying the runner's
 * energy. While a block penalty is active, the meter turns red and jitters.
 */
using Pellabex.DLS;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShieldView : MonoBehaviour
{

    [SerializeField]
    private Image shieldBase;
    [SerializeField]
    private Image inactiveShieldFill;
    [SerializeField]
    private Image activeShieldFill;
    [SerializeField]
    private Image shieldButtonImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI holdText;

    private TacticRunner tacticRunner;

    public bool BlockingEnabled { get; private set; }

    private Vector2 originalPosition;
    private float shakeDuration;
    private const float MAX_SHAKE_DURATION = 1.0f;
    private const float DEFAULT_SHAKE = 2f;
    private const float DECREASE_FACTOR = 1f;


    private GameController gameController;
    /// <summary>
    /// Records whether the player is holding the button, even when blocking could not start yet;
    /// UpdateAll uses it to start a block as soon as energy fills.
    /// </summary>
    private bool blockButtonDown = false;
    /// <summary>
    /// Guards against repeat start and release, so GameController and the DLS events see each
    /// transition only once.
    /// </summary>
    private bool blockActivated = false;
    /// <summary>
    /// Display-only energy. It is copied from the runner on non-predictive updates and otherwise
    /// moves by one per UpdateAll call.
    /// </summary>
    private int virtualEnergy = 0;

    private bool disableInteraction = false;


    public void Initialize(GameController gameController, TacticRunner tacticRunner)
    {
        this.tacticRunner = tacticRunner;
        this.gameController = gameController;
        virtualEnergy = 0;
        shakeDuration = 0;
        originalPosition = GetComponent<RectTransform>().anchoredPosition;
        BlockingEnabled = true;

        blockButtonDown = false;
        holdText.gameObject.SetActive(false);
        holdText.SetLocale("hold_label");
    }

    public void SetBlockEnabled(bool isEnabled)
    {
        BlockingEnabled = isEnabled;
    }

    /// <summary>
    /// Full energy shows a solid meter and a bright button, and starts a block if the button is
    /// already held. Below full, both fills show virtualEnergy / MaxBlockEnergy; for example, 30 of
    /// 100 gives 0.3.
    /// </summary>
    public void UpdateAll(bool predictive)
    {
        if (tacticRunner != null)
        {
            if (tacticRunner.BlockEnergy >= tacticRunner.MaxBlockEnergy)
            {
                inactiveShieldFill.enabled = false;
                activeShieldFill.fillAmount = 1f;
                SetGumEnable(true);
                activeShieldFill.color = Color.white;
                inactiveShieldFill.fillAmount = 0;

                if (blockButtonDown)
                {
                    StartBlocking();
                }
            }
            else
            {
                if (!predictive)
                {
                    virtualEnergy = tacticRunner.BlockEnergy;
                }

                var amount = (float)virtualEnergy / (float)tacticRunner.MaxBlockEnergy;

                activeShieldFill.fillAmount = amount;
                inactiveShieldFill.fillAmount = amount;


                if (!tacticRunner.HoldBlocking)
                {
                    if (virtualEnergy < tacticRunner.MaxBlockEnergy)
                    {
                        // Predicted recharge while not holding, capped at MaxBlockEnergy.
                        ++virtualEnergy;
                    }

                    SetGumEnable(false);

                    inactiveShieldFill.enabled = false;
                    activeShieldFill.color = new Color(1,1,1,.5f);
                }
                else
                {
                    if(virtualEnergy > 0)
                    {
                        --virtualEnergy;
                    }
                    inactiveShieldFill.enabled = true;
                    // While holding, the active fill's alpha equals the fill fraction, so it fades
                    // as energy drains.
                    activeShieldFill.color = new Color(1,1,1, amount);
                }


                // The shake is handled only in the not-full branch. With a lasting penalty it runs
                // for one second, UpdateBlockMeterShake then resets the duration to 0, and the
                // next call starts it again, so the shake repeats until the penalty ends.
                if(tacticRunner.BlockPenalty > 0)
                {
                    if(shakeDuration == 0)
                    {
                        StartBlockMeterShake();
                    }
                    else
                    {
                        UpdateBlockMeterShake();
                    }
                }
                else
                {
                    EndBlockMeterShake();
                }
            }
        }
    }

    private void StartBlockMeterShake()
    {
        // A penalty also clears blockActivated, so a later release will not send ON_BLOCK_RELEASE
        // or call StopBlocking.
        blockActivated = false;
        shakeDuration = MAX_SHAKE_DURATION;
        shieldBase.color = Color.red;
    }

    private void EndBlockMeterShake()
    {
        shakeDuration = 0;
        GetComponent<RectTransform>().anchoredPosition = originalPosition;
        shieldBase.color = Color.white;
    }

    private void UpdateBlockMeterShake()
    {
        if (shakeDuration > 0)
        {
            GetComponent<RectTransform>().anchoredPosition = originalPosition + UnityEngine.Random.insideUnitCircle * DEFAULT_SHAKE;

            // With DECREASE_FACTOR 1 this counts down real seconds, so MAX_SHAKE_DURATION of 1
            // lasts about one second.
            shakeDuration -= Time.deltaTime * DECREASE_FACTOR;
        }
        else
        {
            shakeDuration = 0;
            GetComponent<RectTransform>().anchoredPosition = originalPosition;
        }
    }

    public void SetGumEnable(bool isEnabled)
    {
        shieldButtonImage.color = isEnabled ? Color.white : new Color(1,1,1,0.5f);
    }

    /// <summary>
    /// Hide and Show reset both button flags but do not call GameController.
    /// </summary>
    public void Hide()
    {
        blockButtonDown = false;
        blockActivated = false;
        gameObject.SetActive(false);
    }

    public void Show()
    {
        blockButtonDown = false;
        blockActivated = false;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Needs BlockingEnabled and full energy; otherwise only the held flag is set, and UpdateAll
    /// retries once energy is full.
    /// </summary>
    public void StartBlocking()
    {
        blockButtonDown = true;

        if (blockActivated)
        {
            return;
        }

        if (BlockingEnabled)
        {
            if( tacticRunner.BlockEnergy >= tacticRunner.MaxBlockEnergy)
            {
                blockActivated = true;
                DLSManager.DispatchEvent("ON_BLOCK_TRIGGERED", null);
                gameController.StartBlocking();
            }
        }
    }

    public void StopBlocking()
    {
        blockButtonDown = false;

        if (!blockActivated)
        {
            return;
        }

        blockActivated = false;
        DLSManager.DispatchEvent("ON_BLOCK_RELEASE", null);
        gameController.StopBlocking();
    }

    /// <summary>
    /// Presses and releases between OnSwipe and OnSwipeFinished are ignored.
    /// </summary>
    public void OnBlockButtonDown()
    {
        if(!disableInteraction)
        {
            StartBlocking();
        }
    }

    public void OnBlockButtonUp()
    {
        if (!disableInteraction)
        {
            StopBlocking();
        }
    }

    public void OnSwipe()
    {
        disableInteraction = true;
    }

    public void OnSwipeFinished()
    {
        disableInteraction = false;
    }

    public void ShowHoldText(bool showText)
    {
        holdText.gameObject.SetActive(showText);    
    }
}
