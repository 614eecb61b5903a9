/*
 * On start, looks up the pursuer persona in the DollhouseAPI singleton's level progress and gives
 * this object's renderer the main texture listed for that type.
 */
using UnityEngine;


namespace Dollhouse
{
public class TextureTimedSwap :MonoBehaviour
{

    private Renderer target;
    public TextureSwap[] textures;

    private DollhouseAPI _api;

    void Start()
    {
        target = GetComponent<Renderer>();
        _api = Singleton<DollhouseAPI>.Instance;


        // There is no break, so if several entries match, the last one wins; with no match the
        // material keeps its current texture.
        foreach (TextureSwap textureObject in textures)
        {
            if (textureObject.type == _api.levelProgress.pursuerPersona)
            {
                target.material.SetTexture("_MainTex", textureObject.texture);
            }

        }
    }
}
}
