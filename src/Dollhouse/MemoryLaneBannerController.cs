/*
 * Picks one texture for every banner renderer at Start from the saved progress flag
 * burnedEndMovie: bannerOneYear when it is set, bannerFiftyYears otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dollhouse
{
public class MemoryLaneBannerController : MonoBehaviour
{
    [SerializeField]
    Texture bannerOneYear;
    [SerializeField]
    Texture bannerFiftyYears;

    DollhouseAPI _api;

    [SerializeField]
    List<Renderer> bannerRenderers = new List<Renderer>();


    void Start() 
    {
        _api = DollhouseAPI.Instance;

        if (_api.progressData.burnedEndMovie )
        {
            foreach( Renderer r in bannerRenderers )
            {
                // Renderer.material gives each renderer its own material instance, so the shared
                // material asset is left unchanged.
                r.material.mainTexture = bannerOneYear;
            }
        }
        else 
        {
            foreach( Renderer r in bannerRenderers )
            {
                r.material.mainTexture = bannerFiftyYears;
            }
        }
    }
}
}
