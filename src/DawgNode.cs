/*
 * One node of the word graph: its height, an end-of-word flag, and a map from letter index to the
 * child's position in the node array, parsed from "letter|child" strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class DawgNode
{
    public int Height;
    public bool IsEoW;
    private Dictionary<int, int> children;

    public DawgNode(int h, bool eow, string[] toEdges)
    {
        Height = h;
        IsEoW = eow;
        // Nodes with height 0 get no dictionary, which is why GetAllChildren and GetChild check
        // Height first. An edge string "3|17" becomes key 3 mapped to child 17; a repeated letter
        // makes Add throw.
        if (h > 0)
        {
            children = new Dictionary<int, int>(toEdges.Length);
            for (int i = 0; i < toEdges.Length; i++)
            {
                string[] ce = toEdges[i].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                children.Add(int.Parse(ce[0]), int.Parse(ce[1]));
            }
        }
    }

    public ICollection GetAllChildren()
    {
        if (Height > 0)
            return children.Keys;
        return null;
    }

    public int GetChild(int c)
    {
        int co;
        if (Height > 0 && children.TryGetValue(c, out co))
        {
            return co;
        }
        return -1;
    }

    public override string ToString()
    {
        return string.Format("[h={0},EoW={1},e={2}]", Height, IsEoW, children.Stringify());
    }
}
