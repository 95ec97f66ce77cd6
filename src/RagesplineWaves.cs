/*
 * Creates three child RageSpline outlines with random gradient colours, each with eight points
 * spaced along x. Every frame it sets each point's y from 1D Perlin noise that advances with time.
 * Each spline has its own amplitude in _scales (375, 500, 625) and its own noise offset of 500 ×
 * its index.
 */
using System.Collections.Generic;
using UnityEngine;

public class RagesplineWaves : MonoBehaviour
{
		private const int NUM_SPLINES = 3;
		private const int NUM_POINTS = 8;
		private const float TOTAL_WIDTH = 1900f;
		private const float TOTAL_HEIGHT = 500f;
		private const float SPEED = 0.1f;
		private float _time;
		private List<IRageSpline> _splines = new List<IRageSpline>();
		public float SCALE = 1f;
		private List<float> _scales = new List<float>();

		private void Start()
		{
			for (int i = 0; i < 3; i++)
			{
				GameObject gameObject = new GameObject("rs " + i);
				RageSpline rageSpline = gameObject.AddComponent<RageSpline>();
				rageSpline.optimize = false;
				rageSpline.fill = RageSpline.Fill.None;
				rageSpline.OutlineWidth = 45f;
				rageSpline.outline = RageSpline.Outline.Free;
				rageSpline.outlineGradient = RageSpline.OutlineGradient.Default;
				// Colour 1 has alpha 0 and colour 2 has alpha 1, so the outline gradient runs from
				// transparent to opaque.
				rageSpline.outlineColor1 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 0f);
				rageSpline.outlineColor2 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 1f);
				gameObject.transform.parent = base.transform;
				gameObject.transform.localPosition = Vector3.zero;
				this._splines.Add(rageSpline);
				// 1900 / 8 = 237.5, so the eight points sit at x = 0, 237.5, … up to 1662.5. Each
				// tangent is half a spacing long.
				float num = 237.5f;
				for (int j = 2; j < 10; j++)
				{
					Vector3 center = new Vector3(num * (float)(j - 2), 0f, 0f);
					Vector3 leftControl = new Vector3(-num / 2f, 0f, 0f);
					Vector3 rightControl = new Vector3(num / 2f, 0f, 0f);
					rageSpline.AddPoint(j, center, leftControl, rightControl, 1f, true);
				}
				// After these removals, Update reads and writes point indices 0–7 of each spline.
				rageSpline.RemovePoint(0);
				rageSpline.RemovePoint(0);
				rageSpline.RefreshMesh(true, true, false);
				rageSpline.SetMeshHideFlags(HideFlags.DontSave);
			}
			// Amplitudes per spline, in the same order as _splines.
			this._scales.Add(375f);
			this._scales.Add(TOTAL_HEIGHT);
			this._scales.Add(625f);
			HelperMethods.ChangeLayer(base.gameObject, Layers.uiLayer, false);
		}

		private void Update()
		{
			this._time += Time.deltaTime;
			for (int i = 0; i < 3; i++)
			{
				float num = (float)i;
				float num3 = this._scales[i];
				IRageSpline rageSpline = this._splines[i];
				for (int j = 0; j < 8; j++)
				{
					// Example: spline 1, point 2, SCALE 1 and time 10 give 1 + 2 + 500 = 503. The
					// 500 offset per spline keeps the splines on separate stretches of noise.
					float x = this._time * 0.1f + (float)j * this.SCALE + num * TOTAL_HEIGHT;
					float num4 = Mathf.PerlinNoise(x, 0f);
					Vector3 position = rageSpline.GetPosition(j);
					// Centres the noise on zero. A noise value of 0.75 with an amplitude of 500
					// gives y = 125.
					position.y = (num4 - 0.5f) * num3;
					rageSpline.SetPoint(j, position);
				}
				// The mesh is rebuilt every frame after all eight points have moved.
				rageSpline.RefreshMesh(true, true, false);
				rageSpline.SetMeshHideFlags(HideFlags.DontSave);
			}
		}
}
