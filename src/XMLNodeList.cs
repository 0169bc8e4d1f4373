/*
 * An ArrayList of XMLNode used as a stack: Push appends and returns the new count, and Pop removes
 * and returns the last item.
 */
using UnityEngine;
using System.Collections;

public class XMLNodeList : ArrayList
{
    public XMLNodeList() { }

    public XMLNode Pop()
    {
        XMLNode popedXMLNode = null;

        popedXMLNode = (XMLNode)this[Count - 1];
        Remove(popedXMLNode);
        return popedXMLNode;
    }

    public int Push(XMLNode item)
    {
        this.Add(item);
        return Count;
    }
}
