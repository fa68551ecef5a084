/*
 * Numbers tree lines kept in one flat list by walking the parent links depth-first, rescanning the
 * whole list for each parent.
 */
using System.Collections;
using System.Collections.Generic;

namespace Worm
{
    public static class Orderer
    {
        public static int Renumber(IList items, ITreeLine parent = null, int nr = 1, int level = 0)
        {
            if (level > 99)
            {
                return nr + 1;
            }

            int levelLineNr = 1;

            foreach (ITreeLine n in items)
            {
                if (n.ParentId == parent?.Id)
                {
                    // A parent is numbered before its children: for a root A with a child B, A
                    // gets LineNr 1 and B gets LineNr 2.
                    n.Parent = parent;
                    n.LineNr = nr++;
                    n.LevelLineNr = levelLineNr++;
                    nr = Renumber(items, n, nr, level + 1);
                }
            }
            return nr;
        }
    }
}
