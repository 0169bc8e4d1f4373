/*
 * A node is a Hashtable whose values are strings, child nodes or node lists. GetObject walks a
 * path of keys separated by '>'; after a key that yields a list, the next segment is read as an
 * integer index into it. For example, "a>0>b" reads key a, takes element 0, then reads key b.
 */
using UnityEngine;
using System.Collections;
using System;


public class XMLNode : Hashtable
{
    public XMLNode() { }

    public XMLNodeList GetNodeList(string path)
    {
        return GetObject(path) as XMLNodeList;
    }

    public XMLNode GetNode(string path)
    {
        return GetObject(path) as XMLNode;
    }

    public string GetValue(string path)
    {

        return GetObject(path) as string;
    }

    object GetObject(string path)
    {
        string[] split = path.Split(new Char[] { '>' });
        XMLNode nd = this;
        XMLNodeList ndl = null;
        bool isNodeList = false;

        object obj = null;

        for (int i = 0; i < split.Length; ++i)
        {

            if (isNodeList)
            {
                nd = (XMLNode)ndl[int.Parse(split[i])];
                obj = nd;
                isNodeList = false;
            }
            else
            {

                obj = nd[split[i]];

                if (obj is ArrayList)
                {
                    // This downcast only works when the stored ArrayList really is an XMLNodeList;
                    // otherwise it throws InvalidCastException.
                    ndl = (XMLNodeList)(obj as ArrayList);
                    isNodeList = true;
                }
                else return obj;
            }
        }

        if (isNodeList) return ndl;
        else return nd;
    }


}
