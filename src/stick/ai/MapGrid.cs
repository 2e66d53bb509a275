using UnityEngine;
using System.Collections.Generic;
using dsa;

namespace stick.ai
{
    /// <summary>
    /// Grid over the battlefield (tag MapGrid), centred on this object: 100 cells of CellWidth
    /// along x, yCount rows of LaneWidth along z. Rows 1 to 4 are the four lanes (row r at
    /// z = centre + (r - 2.5) * LaneWidth), rows 0 and 5 the margins beyond them; positions outside
    /// fall into the border cells. The scene puts this object at (0, 0, -7.75), the middle of the
    /// band -11.25..-4.25 where AIManager spawns units, so the lanes lie at z -10.375, -8.625,
    /// -6.875 and -5.125 and x runs from -50 to 50.
    /// </summary>
    public class MapGrid : MonoBehaviour
    {
        public class Node
        {
            public List<IMovement> movements = new List<IMovement>();
        }

        public const float CellWidth = 1.0f;
        public const float LaneWidth = 1.75f;
        private const int _XCount = 100;
        private const int _YCount = 6;

        public int yCount { get { return _YCount; } }
        public Node[,] grid { get; private set; }
        /// <summary>
        /// Grid columns holding each side's units, bottom the lowest and top the highest; bottom 0
        /// and top -1 when a side has none, so that a scan between them finds nothing.
        /// </summary>
        public Pair<int> leftBorder { get; private set; }
        public Pair<int> rightBorder { get; private set; }

        private AIManager _leftKing;

        void Awake()
        {
            grid = new Node[_XCount, _YCount];
            for (int i = 0; i < _XCount; ++i)
            {
                for (int j = 0; j < _YCount; ++j)
                {
                    grid[i, j] = new Node();
                }
            }
            leftBorder = new Pair<int>(0, -1);
            rightBorder = new Pair<int>(0, -1);
        }

        public float gridYToWorldPositionZ(int a_GridY)
        {
            return transform.position.z + (a_GridY - _YCount * 0.5f + 0.5f) * LaneWidth;
        }

        private int worldPositionXToGridX(float a_X)
        {
            return Mathf.Clamp(Mathf.FloorToInt((a_X - transform.position.x) / CellWidth + _XCount * 0.5f), 0, _XCount - 1);
        }

        private int worldPositionZToGridY(float a_Z)
        {
            return Mathf.Clamp(Mathf.FloorToInt((a_Z - transform.position.z) / LaneWidth + _YCount * 0.5f), 0, _YCount - 1);
        }

        /// <summary>
        /// Files every living unit of both kings into its cell, sets its assist.gridY and the borders.
        /// </summary>
        public void updateNode()
        {
            if (null == _leftKing)
            {
                _leftKing = GameObject.Find("statue_left").GetComponent<AIManager>();
            }
            foreach (Node node in grid)
            {
                node.movements.Clear();
            }
            fileKing(_leftKing, leftBorder);
            fileKing(_leftKing.enemyManager, rightBorder);
        }

        private void fileKing(AIManager a_King, Pair<int> a_Border)
        {
            int bottom = _XCount, top = -1;
            foreach (List<IMovement> movements in a_King.getSoldiers().Values)
            {
                foreach (IMovement m in movements)
                {
                    int x = worldPositionXToGridX(m.transform.position.x);
                    int y = worldPositionZToGridY(m.transform.position.z);
                    grid[x, y].movements.Add(m);
                    m.assist.gridY = y;
                    if (x < bottom) bottom = x;
                    if (x > top) top = x;
                }
            }
            a_Border.bottom = top < 0 ? 0 : bottom;
            a_Border.top = top;
        }
    }
}
