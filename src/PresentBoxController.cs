/*
 * Swaps a box between its opened and closed models. Close hides the contents and the opened model
 * and shows the closed one; Open does the reverse. Each model is toggled by both its active state
 * and its Renderer, so an assigned model must have a Renderer. A model left unassigned is skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class PresentBoxController : MonoBehaviour {
  [SerializeField]
  private Transform openedBox;

  [SerializeField]
  private Transform closedBox;

  [SerializeField]
  private List<Transform> contents;

  public void Close() {
    foreach(Transform curContent in contents) {
      curContent.gameObject.SetActive(false);
    }

    if(openedBox) {
      openedBox.gameObject.SetActive(false);
      openedBox.GetComponent<Renderer>().enabled = false;
    }

    if(closedBox) {
      closedBox.gameObject.SetActive(true);
      closedBox.GetComponent<Renderer>().enabled = true;
    }   
  }

  public void Open() {
    if(closedBox) {
      closedBox.gameObject.SetActive(false);
      closedBox.GetComponent<Renderer>().enabled = false;
    }

    if(openedBox) {
      openedBox.gameObject.SetActive(true);
      openedBox.GetComponent<Renderer>().enabled = true;
    }   

    foreach(Transform curContent in contents) {
      curContent.gameObject.SetActive(true);
    }
  }
}
