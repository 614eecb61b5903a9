/*
 * Holds one language's id, display name and the Resources paths of its files.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LanguageInfo
{
    public string id;
    public string name;
    public List<string> filePaths;
}
