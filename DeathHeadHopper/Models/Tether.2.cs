using UnityEngine;

namespace DeathHeadHopper.Models
{
	public class Tether : MonoBehaviour
	{
		public Vector3 origin;
		public Vector3 point;

		[HideInInspector]
		public Material lineMaterial;

		// Tether Appearance
		public Color tetherStartColor;
		public Color tetherEndColor;

		public float curveSpeed;
		public int curveResolution;
		public float colorInterpolation;
		public bool curveEnabled;

		[Header("Texture Scrolling")]
		public Vector2 scrollSpeed;

		// Private
		private Vector3 curvePointSmooth;

		private LineRenderer lineRenderer;

		public Tether()
		{
			tetherStartColor = ColorUtility.TryParseHtmlString("#00C4FD", out Color startColor)
				? new Color(startColor.r, startColor.g, startColor.b, 0.1f)
				: Color.red;
			tetherEndColor = ColorUtility.TryParseHtmlString("#E70A17", out Color endColor)
				? new Color(endColor.r, endColor.g, endColor.b, 0.4f)
				: Color.red;
			curveSpeed = 2f;
			curveResolution = 20;
			curveEnabled = true;
			scrollSpeed = new Vector2(4, 0f);
		}

		protected void Awake()
		{
			// Create line renderer component
			lineRenderer = gameObject.AddComponent<LineRenderer>();

			// Setup material and line shadows
			LineRenderer playerLine = PlayerAvatar.instance.GetComponent<PhysGrabber>().physGrabBeam.gameObject.GetComponent<LineRenderer>();
			lineRenderer.material = playerLine.material;
			lineRenderer.textureMode = playerLine.textureMode;
			lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

			// Animate width curve over whole line
			AnimationCurve line = new();
			line.AddKey(0f, 0f);
			line.AddKey(new Keyframe(0.1f, 0.11f, 0f, 0f));
			line.AddKey(new Keyframe(0.9f, 0.07f, 0f, 0f));
			line.AddKey(1f, 0.05f);
			lineRenderer.widthCurve = line;

			// Get the generated material
			lineMaterial = lineRenderer.material;
		}

		protected void LateUpdate()
		{
			DrawLine();
			ScrollTexture();
		}

		internal void ResetCurvePointSmooth()
		{
			curvePointSmooth = (origin + point) / 2;
		}

		private void DrawLine()
		{
			float speed = curveSpeed;

			// By doing this, we can still curve or not curve based on curveEnabled.
			// I didn't feel like retesting without a lerp speed so this is what we end up with
			if (!curveEnabled) speed = 20f;

			Vector3 curvePoint = (origin + point) / 2;
			Vector3[] linePoints = new Vector3[curveResolution];

			curvePointSmooth = Vector3.Lerp(curvePointSmooth, curvePoint, Time.deltaTime * speed);

			for (int i = 0; i < curveResolution; i++)
			{
				float t = i / (curveResolution - 1f);
				linePoints[i] = CalculateBezierPoint(t, origin, curvePointSmooth, point);
			}

			lineRenderer.positionCount = curveResolution;
			lineRenderer.SetPositions(linePoints);
		}

		private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
		{
			return Mathf.Pow(1f - t, 2f) * p0 + 2 * (1 - t) * t * p1 + Mathf.Pow(t, 2f) * p2;
		}

		private void ScrollTexture()
		{
			if (lineMaterial)
			{
				// Unity has different x and y scaling, so we can force it here
				lineMaterial.mainTextureScale = new Vector2(1f, 1f);
				Vector2 offset = Time.time * scrollSpeed;
				lineMaterial.mainTextureOffset = offset;
				lineMaterial.color = Color.Lerp(tetherStartColor, tetherEndColor, colorInterpolation);

				lineMaterial.EnableKeyword("_EMISSION");
				lineMaterial.SetColor("_EmissionColor", lineMaterial.color);
			}
		}
	}
}
