/*
 * Awake makes sure a GameObject named IosBookEngineSendMessageListener exists. It creates one with
 * the listener component only when GameObject.Find finds none, so reloading the scene does not add
 * a second listener.
 */
using UnityEngine;

public class IosBookEngineIntializer : MonoBehaviour {

  private void Awake() {
    GameObject sendMessageListenerGameObj = GameObject.Find(@"IosBookEngineSendMessageListener");
    if (!sendMessageListenerGameObj) {
      sendMessageListenerGameObj = new GameObject();
      sendMessageListenerGameObj.name = @"IosBookEngineSendMessageListener";

      sendMessageListenerGameObj.AddComponent(typeof(IosBookEngineSendMessageListener));
    }
  }

  private void Start() {
  }

  private void Update() {
  }
}
