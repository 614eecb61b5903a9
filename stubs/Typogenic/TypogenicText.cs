// Stand-in for TypogenicText (Typogenic signed-distance text component): plain replacement; the
// scripts only name the type, so it has no members.
using UnityEngine;

public class TypogenicText : MonoBehaviour
{
}
