/*
 * Animates a level star. Start records the label's scale and collapses the label and sprite to
 * zero. GrowStar tweens both back up and enables the component so Update spins the star.
 * ShrinkStar tweens them to zero and disables the component when the sprite tween completes, which
 * stops the rotation.
 */
using UnityEngine;

public class ExpBarStar : MonoBehaviour
{
	public Transform _t;
	public GameObject _go;

	public tk2dSprite _sprite;
	public CCText _lvl;

	public float _rotationSpeed = 240f; // degrees-per-second
	public float _scaleUpTime = 0.5f;
	public float _scaleDownTime = 0.5f;

	private Vector3	_lvlScale;
	private Transform	_lvlT;

	void Start ()
	{
		_lvlT = _lvl.transform;
		_lvlScale = _lvlT.localScale;

		_lvlT.localScale = Vector3.zero;
		_sprite.scale = Vector3.zero;
	}

	public void GrowStar()
	{
		Holoville.HOTween.HOTween.To(_lvlT, _scaleUpTime, new Holoville.HOTween.TweenParms().Prop("localScale", _lvlScale) .Ease(Holoville.HOTween.EaseType.EaseOutCubic));

		Holoville.HOTween.HOTween.To(_sprite, _scaleUpTime, new Holoville.HOTween.TweenParms().Prop("scale", new Vector3(1,1,1)) .Ease(Holoville.HOTween.EaseType.EaseOutCubic));
		this.enabled = true;
	}

	public void ShrinkStar()
	{
		Holoville.HOTween.HOTween.To(_lvlT, _scaleDownTime, new Holoville.HOTween.TweenParms().Prop("localScale", Vector3.zero) .Ease(Holoville.HOTween.EaseType.EaseInCubic));

		Holoville.HOTween.HOTween.To(_sprite, _scaleDownTime, new Holoville.HOTween.TweenParms().Prop("scale", Vector3.zero) .Ease(Holoville.HOTween.EaseType.EaseInCubic) .OnComplete(ScaleDownComplete));
	}

	private void ScaleDownComplete()
	{
		this.enabled = false;
	}

	void Update ()
	{
		// At the default 240 degrees per second, a 60 fps frame turns the star about 4 degrees
		// around its local z axis.
		_t.Rotate(0f, 0f, _rotationSpeed * Time.deltaTime, Space.Self);
	}

	public void SetLevel(int lvl)
	{
		_lvl.Text = lvl.ToString();
	}
}
