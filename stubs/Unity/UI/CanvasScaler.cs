// Stand-in for the Unity engine: UI CanvasScaler (computes its Canvas's scale factor from the stand-in Screen as Unity does).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight = 0;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;
        [SerializeField] protected float m_DefaultSpriteDPI = 96;
        [SerializeField] protected float m_DynamicPixelsPerUnit = 1;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
        public Unit physicalUnit { get { return m_PhysicalUnit; } set { m_PhysicalUnit = value; } }
        public float fallbackScreenDPI { get { return m_FallbackScreenDPI; } set { m_FallbackScreenDPI = value; } }
        public float defaultSpriteDPI { get { return m_DefaultSpriteDPI; } set { m_DefaultSpriteDPI = Mathf.Max(1, value); } }
        public float dynamicPixelsPerUnit { get { return m_DynamicPixelsPerUnit; } set { m_DynamicPixelsPerUnit = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected override void OnDisable()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.scaleFactor = 1;
                canvas.referencePixelsPerUnit = 100;
            }
            base.OnDisable();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas)
                return;
            if (canvas.renderMode == RenderMode.WorldSpace)
            {
                canvas.scaleFactor = m_DynamicPixelsPerUnit;
                canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
                return;
            }
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize:
                    canvas.scaleFactor = m_ScaleFactor;
                    canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
                    break;
                case ScaleMode.ScaleWithScreenSize:
                    canvas.scaleFactor = ScaleWithScreenSize();
                    canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    float dpi = Screen.dpi == 0 ? m_FallbackScreenDPI : Screen.dpi;
                    float targetDPI = TargetDpi();
                    canvas.scaleFactor = dpi / targetDPI;
                    canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit * targetDPI / m_DefaultSpriteDPI;
                    break;
            }
        }

        private float ScaleWithScreenSize()
        {
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                default:
                    // A weighted average in log space, so matching width 2x and height 0.5x gives 1.
                    double logWidth = Math.Log(screenSize.x / m_ReferenceResolution.x, 2);
                    double logHeight = Math.Log(screenSize.y / m_ReferenceResolution.y, 2);
                    double logWeightedAverage = logWidth + (logHeight - logWidth) * Mathf.Clamp01(m_MatchWidthOrHeight);
                    return (float)Math.Pow(2, logWeightedAverage);
            }
        }

        private float TargetDpi()
        {
            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters: return 2.54f;
                case Unit.Millimeters: return 25.4f;
                case Unit.Inches: return 1;
                case Unit.Points: return 72;
                default: return 6;
            }
        }
    }
}
