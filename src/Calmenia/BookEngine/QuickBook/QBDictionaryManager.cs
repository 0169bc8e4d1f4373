/*
 * Shows a popup with a picture or definition for a tapped word, as a child of the object this
 * manager sits on. LoadDefinitionForWordAtPosition first clears all existing children through
 * freeDictionaryObjects. If the book's active dictionary mode has an entry for the word, it then
 * instantiates the QBDictionaryPrefab resource under the manager and passes it the mode, file
 * path, position and word. startAnimation sets a flag that Update uses to grow the manager's scale
 * from zero toward one. When the animation is not running, Update keeps clearing the animation and
 * request flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calmenia.BookEngine.QuickBook {
public class QBDictionaryManager : MonoBehaviour {
    private bool mStartAnim = false;
    private float mTempScale = 0f;
    private bool mIsDefReq = false;
    private string mOrientation = null;
    public float mHeight = 0;

    private void Start()
    {
    
    }

    void Update()
    {
        if(mStartAnim == true && mTempScale < 1) 
        {
            // Each frame adds 0.05 to every axis, so growing from 0 to 1 takes roughly twenty
            // frames.
            gameObject.transform.localScale = new Vector3 (mTempScale+0.05f, mTempScale+0.05f, mTempScale+0.05f);
            mTempScale = mTempScale + 0.05f;
        }
        else
        {
            // This branch runs on every frame in which no animation is active, so mIsDefReq is
            // cleared again one frame after being set.
            mTempScale = 0f;
            mStartAnim = false;
            mIsDefReq = false;
        }
    }

    public void setOrientation(string st)
    {
        mOrientation = st;
    }
    public string getOrientation()
    {
        return mOrientation;
    }

    public void startAnimation()
    {
        mStartAnim = true;
    }

    public void LoadDefinitionForWordAtPosition(string word, Vector2 pos, BookConfig bookConfig)
    {
        freeDictionaryObjects();

        // Restores full size before loading, so the popup is visible even if startAnimation is
        // never called.
        transform.localScale = new Vector3(1,1,1);
        if(mIsDefReq == true)
            return;

        // Returns without creating anything only when the active mode's mapping exists and lacks
        // the word. A null mapping, or a mode other than "pictionary" or "dictionary", falls
        // through to instantiating the prefab.
        if((bookConfig.book.dictionary_mode=="pictionary" && bookConfig.book.defaults.word_to_pics_mapping!=null && !bookConfig.book.defaults.word_to_pics_mapping.ContainsKey(word)) ||
            (bookConfig.book.dictionary_mode=="dictionary" && bookConfig.book.defaults.word_to_defn_mapping!=null && !bookConfig.book.defaults.word_to_defn_mapping.ContainsKey(word)))
            return;

        mIsDefReq = true;

        GameObject prefab = Resources.Load("QBDictionaryPrefab") as GameObject;
        GameObject clone = Instantiate(prefab) as GameObject;
        clone.transform.parent = gameObject.transform;
        QBDictionary definition = clone.GetComponent<QBDictionary>();

        if(bookConfig.book.dictionary_mode=="pictionary" && bookConfig.book.defaults.word_to_pics_mapping!=null) {
                                
            string filename = null;
            // TryGetValue leaves filename null when the word is missing, and a stored null value
            // leads to the same branch.
            bookConfig.book.defaults.word_to_pics_mapping.TryGetValue(word, out filename);
            if(filename!=null)
            {
                definition.setDictionaryMode(bookConfig.book.dictionary_mode);
                definition.setImageDataPath(PageFlipScript.path + filename);
                definition.setPosition(pos);
                definition.setWord(word);
            }
            else
            {
                // Destroys the QBDictionary component, while the cloned GameObject stays a child
                // until the next freeDictionaryObjects call.
                GameObject.Destroy(definition);
                definition = null;
            }
        }

        if(bookConfig.book.dictionary_mode=="dictionary" && bookConfig.book.defaults.word_to_defn_mapping!=null) {
            
            string filename = null;
            bookConfig.book.defaults.word_to_defn_mapping.TryGetValue(word, out filename);
            
            if(filename!=null)
            {
                definition.setDictionaryMode(bookConfig.book.dictionary_mode);
                // In dictionary mode the mapped value is also treated as a file name under
                // PageFlipScript.path.
                definition.setImageDataPath(PageFlipScript.path + filename);
                definition.setPosition(pos);
                definition.setWord(word);
            }
            else
            {
                GameObject.Destroy(definition);
                definition = null;
            }
        }

    }

    public void freeDictionaryObjects()
    {
        List<GameObject> children = new List<GameObject>();
        // Children are copied into a list first, so destroying them does not change the transform
        // while it is being enumerated.
        foreach (Transform child in transform) children.Add(child.gameObject);
        children.ForEach( (child) => GameObject.Destroy(child) );

        // Recentres the manager and stops any grow animation, so the next popup starts from a
        // known state.
        transform.localPosition = new Vector3(0, 0, 0);
        mTempScale = 0f;
        mStartAnim = false;
        mIsDefReq = false;
    }
}

}
