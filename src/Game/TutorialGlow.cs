/*
 * Animates a pulsing glow on its own UI object. Each frame it fades the material colour's alpha
 * from the runtime glow colour toward 0.2 and scales the rect by the runtime curve around a stored
 * base size and position. Its timer restarts whenever it completes, and the base values must be
 * set before the first Update.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class TutorialGlow : MonoBehaviour
    {
        public Timer timerGlow = new Timer();
        public Vector2 sizeGlow;
        public Vector2 positionGlow;

        void Awake()
        {
            timerGlow.Start(timerGlow.duration, Timer.Type.NORMAL);
            IMaskedImages maskedImages = gameObject.GetComponent<IMaskedImages>();
            Material mat = maskedImages.GetModifiedMaterialByMask();
            Color clr = Color.white;
            // Starts fully transparent, so nothing shows before the first Update sets the real
            // colour.
            clr.a = 0.0f;
            mat.SetColor("_Color", clr);
        }
        // Update is called once per frame
        void Update()
        {
            if (timerGlow.Update(-1f))
            {
                timerGlow.Start(timerGlow.duration, Timer.Type.NORMAL);
            }
            Color start = Tutorial.TutorialRuntime.GlowColor;
            Color clr = new Color(start.r, start.g, start.b);
            clr.a = Mathf.Lerp(start.a, 0.2f, timerGlow.progress);

            IMaskedImages maskedImages = gameObject.GetComponent<IMaskedImages>();
            Material mat = maskedImages.GetModifiedMaterialByMask();
            mat.SetColor("_Color", clr);

            RectTransform rt = gameObject.GetComponent<RectTransform>();

            float scale = Tutorial.TutorialRuntime.GlowCurve.Evaluate(timerGlow.progress);
            // Scale 1 leaves the base size, and growth is shifted by the pivot so the centre stays
            // put: size 100x50, scale 1.2 and pivot (0,0.5) give sx 20, sy 10, offset (-10,0) and
            // a final size of 120x60.
            float sx = sizeGlow.x * (scale - 1.0f);
            float sy = sizeGlow.y * (scale - 1.0f);
            Vector2 offset = new Vector2(
                (rt.pivot.x - 0.5f) * sx,
                (rt.pivot.y - 0.5f) * sy
            );

            rt.anchoredPosition = positionGlow + offset;

            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeGlow.x + sx);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeGlow.y + sy);
        }
    }
}
