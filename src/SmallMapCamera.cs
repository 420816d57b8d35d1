/*
 * Renders this camera into its own 280×160 texture for the minimap and hands that texture to the
 * control panel, retrying every frame until the panel exists and accepts it; the texture is
 * destroyed along with this object.
 */
using UnityEngine;
using System.Collections;

public class SmallMapCamera : MonoBehaviour
{
    public RenderTexture renderTexture { get; private set; }

    private Camera cam;
    
    IEnumerator Start()
    {
        cam = this.transform.GetComponent<Camera>();
        cam.renderingPath = RenderingPath.DeferredLighting;
        // The default aspect of 1.75 equals the texture's 280 / 160.
        cam.aspect = aspect;
        renderTexture = new RenderTexture(280, 160, 24, RenderTextureFormat.ARGB32);
        cam.targetTexture = renderTexture;

        bool setSuccess = false;
        ControlPanelCtrl controlPanel = null;
        // The loop ends only when setMiniMap returns true; until then the panel lookup is repeated
        // while it is missing.
        while (!setSuccess)
        {
            yield return null;
            if (!controlPanel)
            {
                controlPanel = UIManager.instance.getPanelInBase<ControlPanelCtrl>();
            }

            if (controlPanel)
            {
                setSuccess = controlPanel.setMiniMap(renderTexture);
            }
        }
    }

    private void OnDestroy()
    {
        if (!renderTexture)
        {
            return;
        }

        Destroy(renderTexture);
    }

    public float aspect = 1.75f;


}
