using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace TMPro.Effects
{
/// <summary>
/// Sweeps a band of flashColor along the text, and writes a matching alpha to a transparent child
/// copy.
/// </summary>
[RequireComponent(typeof(GumTimer))]
public class TMP_Effect_Flash : TMP_Effect
{
	[SerializeField]
	Color32 flashColor = Color.white;

	[SerializeField]
	public float flashWidth = 9;

	[SerializeField]
	float flashBleed = 9;

	// Speed (in seconds) for a flash to run
	[SerializeField]
	public float flashSpeed = .7f;

	[SerializeField]
	int loops = -1;

	[SerializeField]
	float loopDelay = .5f;

	[SerializeField]
	float maxOutlineOpacity = 1f;

	[SerializeField]
	GoEaseType easeType = GoEaseType.QuartOut;

	float finalBleed = .1f;

	string previousText;

	// Progress of color change on characters
	public float characterProgress {get; set;}
	public float bleedSize {get; set;}

	public void MarkAsDuplicate()
	{
		Destroy(this);
	}

	protected override void Start ()
	{
		base.Start();

		gumTimer = GetComponent<GumTimer>();

		StartFlashProcess();
	}

	protected override void CopyValuesToInternal(TMP_Effect target)
	{
		TMP_Effect_Flash targetFlash = target as TMP_Effect_Flash;
		targetFlash.flashWidth = flashWidth;
		targetFlash.flashSpeed = flashSpeed;
		targetFlash.flashColor = flashColor;
	}

	/// <summary>
	/// -1 loops means endless. For any value but 1 the count is cut by one because the first flash
	/// starts right away, e.g. 3 leaves 2 for the timer. With 1 no timer starts and only one flash
	/// runs.
	/// </summary>
	public void StartFlashProcess(int loopAmount = -1)
	{
		loops = loopAmount;

		DuplicateText();
		ResetFlashParams();

		//decrement loops previously sent to timer tween based on flash logic
		if (loops != 1)
		{
			loops = Mathf.Max(-1, loops - 1);
			StartFlashTimerTween();
		}

		CreateFlashTween();
	}

    TextMeshProUGUI duplicateText;
    GameObject duplicateObject;
    /// <summary>
    /// The copy loses its children and effects, and its own flash is destroyed so it does not copy
    /// itself again. It gets its own material so turning the outline off leaves the original alone.
    /// Its colour is clear so only the alphas written later show. A restart replaces the last copy.
    /// </summary>
    void DuplicateText() {
        if (duplicateObject != null) {
            Destroy(duplicateText.fontMaterial);
            Destroy(duplicateObject);
        }
        duplicateObject = Instantiate(this.gameObject);

        // Remove Children
        for(int i = 0; i < duplicateObject.transform.childCount; ++i) {
            Destroy(duplicateObject.transform.GetChild(i).gameObject);
        }

		TMP_Effect_Manager.RemoveAllFXFrom(duplicateObject);
		duplicateObject.GetComponent<TMP_Effect_Flash>().MarkAsDuplicate();

        duplicateObject.transform.SetParent(this.transform, false);
		duplicateObject.transform.localPosition = Vector3.zero;
        duplicateText = duplicateObject.GetComponent<TextMeshProUGUI>();
        duplicateText.renderFXTags = false;
        duplicateText.fontMaterial = new Material(duplicateText.fontMaterial);
        duplicateText.fontMaterial.DisableKeyword("OUTLINE_ON");
        duplicateText.color = Color.clear;
    }

	GumTimer gumTimer;

	// Flash colors during a bleed period, to be read by the manager and applied to vertex data
	List<Color32> characterLengthColors;
	// Alpha of colors to be written to the duplicate text.
	List<Color32> characterAlphaColors;

	List<Color32> initialCharacterLengthColors;

	// Keeping track of the loops through, to be able to cancel
	GoTween flashTween;

	float colorProgressOffset = 0f;

	#region Flash Tweens
	void CreateFlashTween()
	{
		ClearFlashTween();
		StartFlashTween();
	}
	void StartFlashTween()
	{
		// Progress overshoots to 1.1 so the band fully leaves the end of the text.
		colorProgressOffset = .1f;

        GoTweenConfig config = new GoTweenConfig();
        config.easeType = easeType;
		// Go animates these properties by name; renaming characterProgress or bleedSize breaks the
		// tween.
		config.floatProp("characterProgress", 1 + colorProgressOffset);
		config.floatProp("bleedSize", finalBleed);
        config.onUpdate(OnTweenUpdate);
        config.onComplete(OnFlashTweenComplete);
        this.flashTween = Go.to(this, flashSpeed, config);

	}

	public void OnFlashTweenComplete(AbstractGoTween tween)
	{
		ResetFlashParams();
	}
	#endregion

	void ResetFlashParams()
	{
		characterProgress = 0f;
		bleedSize = 1;
	}

	#region Flash Timer Tween
	void StartFlashTimerTween()
	{
		// One period covers a flash plus the pause, e.g. 0.7 + 0.5 = 1.2 s.
		gumTimer.StartTimerTween(flashSpeed + loopDelay, loops, OnTimerTweenComplete, true);
	}

	public void OnTimerTweenComplete(AbstractGoTween tween)
	{
		//"time to flash again!"
		if (loops != 0)
		{
			CreateFlashTween();
		}
	}
	#endregion

	public void OnTweenUpdate(AbstractGoTween tween)
	{
		if (CheckInitialColors())
		{
			UpdateDuplicate();
			CreateCharacterLengthColors();
			ChangeVertexColors();
		}
	}

	void UpdateDuplicate()
	{
		if (duplicateText.text != this.textInfo.textComponent.text) {
            duplicateText.text = this.textInfo.textComponent.text;
        }
	}

	#region Flash Logic
	//Checks if we need to set our initial colors
	bool CheckInitialColors()
	{
		//Here, we need to check if the display text might be different than the one we had on tween creation
		//Ignores if it's just getting larger than the previous
		if (this.textInfo.characterInfo.Length >= textInfo.characterCount)
		{
			// Initial colours are captured once the text has characters; later text changes do not
			// capture them again.
			if (initialCharacterLengthColors == null || initialCharacterLengthColors.Count == 0)
			{
				SetInitialTextColors();
			}

			return true;
		}

		//We need to wait until the text has caught up
		return false;
	}

	//Stores the initial colors and sets the char color values
	void SetInitialTextColors()
	{
		int characterCount = textInfo.characterCount;
		initialCharacterLengthColors = new List<Color32>();

		if (textInfo.characterInfo.Length >= characterCount)
		{
			for (int i=0; i<characterCount; i++)
			{
				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
				Color32[] vertexColors = textInfo.meshInfo[materialIndex].colors32;
				int index = textInfo.characterInfo[i].vertexIndex;

				initialCharacterLengthColors.Add(vertexColors[index + 0]); // Bottom Left
				initialCharacterLengthColors.Add(vertexColors[index + 1]); // Bottom Right
				initialCharacterLengthColors.Add(vertexColors[index + 2]); // Top Left
				initialCharacterLengthColors.Add(vertexColors[index + 3]); // Top Right
			}
		}
	}

	//gather & process indexes of text determined to be affected by the flash params
	void CreateCharacterLengthColors()
	{
		// bleedSize tweens from 1 to 0.1, shrinking the band as it moves. Positions count
		// vertices, four per character.
		float finalBleedSize = flashBleed * bleedSize;
		float finalWidthSize = flashWidth * bleedSize;

		characterLengthColors = new List<Color32>();
		characterAlphaColors = new List<Color32>();

		int characterCount = textInfo.characterCount * 4;
		// Example: 10 characters make 40 vertices; at progress 0.5 the centre is 20. With width 9,
		// bleed 9 and bleedSize 1, vertices 12 to 28 take flashColor and the fade reaches from 2
		// to 38.
		float widthMaxPosition = (float)characterCount * characterProgress;
		float widthMinPosition = widthMaxPosition - (finalBleedSize + finalWidthSize);

		for (int i=0; i<characterCount; i++)
		{
			// Clamped so vertices beyond the captured colours reuse the last captured colour.
			int initialColorIndex = Mathf.Min(initialCharacterLengthColors.Count - 1, i);
			bool isInColorLengthWidth = (i > (widthMaxPosition - (finalBleedSize + finalWidthSize))) && (i < (widthMaxPosition + (finalBleedSize + finalWidthSize)));
			// Vertex index divided by 4 gives the character index for the range test.
			bool isInRange = IsInRange(initialColorIndex / 4);

			//char will be altered
			if (isInColorLengthWidth  && isInRange)
			{
				if (i < widthMaxPosition - (finalWidthSize)  || i > widthMaxPosition + (finalWidthSize))
				{
					float charPositionDifference = Mathf.Abs(i - widthMaxPosition);
					// 1 at the inner edge of the fade and 0 at the outer, e.g. distance 13 with
					// width 9 and bleed 9 gives 1 - 4/9 ≈ 0.56.
					float colorProportional = 1f - ((charPositionDifference - finalWidthSize) / finalBleedSize);

					characterLengthColors.Add(GumUtil.GetProportionalColor(initialCharacterLengthColors[initialColorIndex], flashColor, colorProportional));
					characterAlphaColors.Add(GumUtil.GetProportionalAlpha(flashColor, colorProportional * maxOutlineOpacity));
				} else
				{
					characterLengthColors.Add(flashColor);
					characterAlphaColors.Add(GumUtil.GetProportionalAlpha(flashColor, maxOutlineOpacity));
				}
			}
			//char will be skipped
			else
			{
				characterLengthColors.Add(initialCharacterLengthColors[initialColorIndex]);
				characterAlphaColors.Add(GumUtil.GetProportionalAlpha(flashColor, 0));
			}
		}
	}

	void ChangeVertexColors() {
        Color32[] vertexColors, vertexAlphaColors;
		int characterCount = textInfo.characterCount;

		if (textInfo.characterInfo.Length >= characterCount)
		{
			for (int i=0; i<characterCount; i++)
			{
				int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
				vertexColors = textInfo.meshInfo[materialIndex].colors32;
				int index = textInfo.characterInfo[i].vertexIndex;

                vertexAlphaColors = duplicateText.textInfo.meshInfo[materialIndex].colors32;
                // The copy's mesh may not be built yet; that character is skipped.
                if(vertexAlphaColors == null) {continue;}

				if (textInfo.characterInfo[i].isVisible)
				{
					vertexColors[index + 0] = characterLengthColors[i * 4 + 0]; // Bottom Left
					vertexColors[index + 1] = characterLengthColors[i * 4 + 1]; // Bottom Right
					vertexColors[index + 2] = characterLengthColors[i * 4 + 2]; // Top Left
					vertexColors[index + 3] = characterLengthColors[i * 4 + 3]; // Top Right
					textComponent.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

                    if(characterAlphaColors.Count >= i*4 + 3 && vertexAlphaColors.Length >= index + 3) {
                        vertexAlphaColors[index + 0] = characterAlphaColors[i * 4 + 0]; // Bottom Left
                        vertexAlphaColors[index + 1] = characterAlphaColors[i * 4 + 1]; // Bottom Right
                        vertexAlphaColors[index + 2] = characterAlphaColors[i * 4 + 2]; // Top Left
                        vertexAlphaColors[index + 3] = characterAlphaColors[i * 4 + 3]; // Top Right
                        duplicateText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
                    }
				}
			}
		}
	}
	#endregion

	#region Teardown
	void ClearFlashTween()
	{
		if (flashTween != null)
		{
            flashTween.destroy();
            flashTween = null;
		}
	}
	#endregion

	void OnDestroy()
	{
		ClearFlashTween();
	}
}
}
