/*
 * Factories for scene objects on a 768 by 1024 canvas. Each one builds a game object, adds AULayer
 * and a role component, names it and returns the layer. The animation, button and toggle button
 * layers are sprite layers with one extra component. CreateCamera sets up an orthographic camera
 * that frames exactly that canvas, with a full-size layer parented to it.
 */
using UnityEngine;

namespace Calmenia.BookEngine.CrazyHairDay {
    public static class AUInstantiator {

        private  const float SCREEN_WIDTH = 768f;
        private  const float SCREEN_HEIGHT = 1024f;

        public static AULayer CreateSceneLayer() {
            GameObject go = new GameObject();
            go.AddComponent(typeof(AULayer));
            go.AddComponent(typeof(AUScene));
            go.name = "Scene";
            AULayer l = go.GetComponent<AULayer>();
            // Scene and empty layers get the full canvas size; sprite and plane layers keep
            // AULayer's starting size.
            l.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
            return l;
        }

        public static AULayer CreateSpriteLayer() {
            GameObject go = new GameObject();
            go.AddComponent(typeof(AULayer));
            go.AddComponent(typeof(AUSprite));
            // The MeshRenderer read here comes with the sprite component. Shadows are switched off
            // so the flat sprites neither cast nor receive them.
            go.GetComponent<MeshRenderer>().castShadows = false;
            go.GetComponent<MeshRenderer>().receiveShadows = false;
            go.name = "Sprite";
            return go.GetComponent<AULayer>();
        }

        public static AULayer CreatePlaneLayer() {
            GameObject go = new GameObject();
            go.AddComponent(typeof(AULayer));
            go.AddComponent(typeof(AUPlane));
            go.GetComponent<MeshRenderer>().castShadows = false;
            go.GetComponent<MeshRenderer>().receiveShadows = false;
            go.name = "Plane";
            return go.GetComponent<AULayer>();
        }
        
        public static AULayer CreateAnimationSpriteLayer() {
            AULayer l = CreateSpriteLayer();
            Component animation = l.gameObject.AddComponent(typeof(AUAnimations));
            // Setting the component's name renames its game object, replacing the Sprite name set
            // by CreateSpriteLayer.
            l.name = "Animation Sprite";
            return l;
        }

        public static AULayer CreateButtonLayer() {
            AULayer l = CreateSpriteLayer();
            Component button = l.gameObject.AddComponent(typeof(AUButton));
            l.name = "Button";
            return l;
        }

        public static AULayer CreateToggleButtonLayer() {
            AULayer l = CreateSpriteLayer();
            Component button = l.gameObject.AddComponent(typeof(AUToggleButton));
            l.name = "Toggle Button";
            return l;
        }

        public static Camera CreateCamera() {
            GameObject go = new GameObject();
            go.name = "Main Camera";
            go.AddComponent(typeof(Camera));
            Camera c = go.GetComponent<Camera>();
            c.tag = "MainCamera";
            c.orthographic = true;
            // Orthographic size is half the visible height, so 512 shows all 1024 units.
            c.orthographicSize = SCREEN_HEIGHT/2;
            c.near = 0;
            c.far = 1000;
            c.backgroundColor = Color.white;
            c.clearFlags = CameraClearFlags.SolidColor;
            // Centring the camera at (384, 512) puts the canvas origin at the bottom-left corner
            // of the view.
            c.transform.position = new Vector3(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2, 0);
            GameObject l = new GameObject();
            l.name = "Camera Layer";
            l.AddComponent(typeof(AULayer));
            AULayer layer = l.GetComponent<AULayer>();
            layer.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
            layer.swallowsTouches = false;
            layer.manualZ = true;
            layer.transform.parent = c.transform;
            // The world position puts the layer at the canvas origin, halfway through the clip
            // range: z = (1000 - 0) / 2 + 0 = 500.
            layer.transform.position = new Vector3(0, 0, (c.far - c.near) / 2 + c.near);
            // The audio listener sits on the camera, so sounds are heard from its position.
            go.AddComponent(typeof(AudioListener));
            return c;
        }

        public static AULayer CreateEmptyLayer() {
            GameObject go = new GameObject();
            go.AddComponent(typeof(AULayer));
            go.name = "layer";
            AULayer l = go.GetComponent<AULayer>();
            l.size = new Vector2(SCREEN_WIDTH, SCREEN_HEIGHT);
            return l;
        }
    }
}
