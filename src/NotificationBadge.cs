/*
 * Shows a count badge. A positive number is written into whichever of the two text fields are
 * assigned and turns the sprite white. Zero or a negative number clears the texts and makes the
 * sprite fully transparent. Awake starts the badge hidden by passing 0.
 */
using UnityEngine;

public class NotificationBadge : MonoBehaviour
{
	public tk2dSprite badgeSprite;
	public tk2dTextMesh badgeText;
	public TextBoxProxy text;
	
	private void Awake()
	{
		this.SetBadgeNumber(0);
	}

	public void SetBadgeNumber(int number)
	{
		if (number <= 0)
		{
			this.HideBadge();
		}
		else
		{
			if (this.badgeText != null)
			{
				this.badgeText.text = number.ToString();
			}
			if (this.text != null)
			{
				this.text.text = number.ToString();
			}
			this.ShowBadge();
		}
	}

	private void HideBadge()
	{
		// badgeSprite must be assigned, because it is used without a null check. The badge is
		// hidden by colour, and the object stays active.
		this.badgeSprite.color = Color.clear;
		if (this.badgeText != null)
		{
			this.badgeText.text = string.Empty;
		}
		if (this.text != null)
		{
			this.text.text = string.Empty;
		}
	}

	private void ShowBadge()
	{
		this.badgeSprite.color = Color.white;
	}
}
