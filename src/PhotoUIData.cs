/*
 * Serializable plain data holding one title string and two string arrays.
 */
using UnityEngine;

[System.Serializable]
public class PhotoUIData
{

	public string titleLocal;

	public string[] descLocal;

	public string[] splashPath;
}
