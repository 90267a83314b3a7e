/*
 * A* search over an int grid: Find grows an open list from the start cell, always expanding the
 * node with the lowest F, until the goal cell enters the open list or no nodes remain, then
 * follows parent links back into a path. Straight steps cost 10 and diagonal steps 14, and the
 * heuristic is Manhattan distance times 10. Cells are walkable only inside the Grid bounds and
 * when marked Free or OwnAtCraft.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathFinder {
    public static int DIRECT_G = 10;
    public static int DIAGONAL_G = 14;
    public static int H_MULTIPLYER = 10;

    public class Node {
        public int x, y;
        public int H, G;
        public Node parent;

        public Node(int x, int y, int G, Vector2 goal) {
            this.x = x;
            this.y = y;
            this.G = G;
            // Manhattan distance scaled by H_MULTIPLYER; from (2,3) toward a goal at (5,7) this is
            // 10 * (3 + 4) = 70.
            this.H = H_MULTIPLYER * (Math.Abs(x - (int)goal.x)+ Math.Abs(y - (int)goal.y));
        }

        public int F { get { return this.G + this.H; } }
    }

    public static List<Node> Find(Vector2 start, Vector2 goal, int[,] map) {
        Node firstNode = new Node((int)start.x, (int)start.y, 0, goal);
        List<Node> open = new List<Node>();
        List<Node> closed = new List<Node>();
        open.Add(firstNode);

        while (open.Count > 0) {
            Node currentNode = GetNodeWithMinimalF(open);
            open.Remove(currentNode);
            closed.Add(currentNode);

            List<Node> neigbours = GetNeigbourNodes(currentNode, goal, map);
            foreach (Node child in neigbours) {
                if (GetNodeWithCoord(child.x, child.y, closed) != null)
                    continue;
                else if (!CanWalk(child.x, child.y, map))
                    continue;

                Node openChild = GetNodeWithCoord(child.x, child.y, open);
                if (openChild == null) {
                    child.parent = currentNode;
                    child.G = CalculateG(currentNode, child);
                    open.Add(child);
                } else if (CalculateG(currentNode, child) < openChild.G) {
                    // A cheaper way to a node already in the open list becomes its way.
                    openChild.parent = currentNode;
                    openChild.G = CalculateG(currentNode, openChild);
                }
            }

            // The search stops as soon as the goal is put in the open list rather than when it is
            // expanded, so the path is the one through the parent that first reached it.
            if (GetNodeWithCoord((int)goal.x, (int)goal.y, open) != null)
                break;
        }

        // GetPath returns null when the loop ended because the open list ran out without the goal.
        return GetPath(start, goal, open);
    }

    private static List<Node> GetPath(Vector2 start, Vector2 goal, List<Node> open) {
        List<Node> path = new List<Node>();
        Node goalNode = GetNodeWithCoord((int)goal.x, (int)goal.y, open);

        if (goalNode == null)
            return null;

        Node parentNode = goalNode;

        while (parentNode.parent != null) {
            path.Add(parentNode);
            parentNode = parentNode.parent;
        }
        // The start node has no parent, so it is added after the loop; after reversing, the list
        // runs from start to goal, both included.
        path.Add(parentNode);
        path.Reverse();

        return path;
    }

    private static int CalculateG(Node parent, Node child) {
        // Example: a parent with G 10 gives a diagonal child G 24 and a straight child G 20.
        return parent.G + ((parent.x != child.x && parent.y != child.y) ? DIAGONAL_G : DIRECT_G);
    }

    private static List<Node> GetNeigbourNodes(Node node, Vector2 goal, int[,] map) {
        List<Node> neigbours = new List<Node>();

        for (int i = node.x - 1; i <= node.x + 1; i++) {
            for (int j = node.y - 1; j <= node.y + 1; j++) {
                if (node.x == i && node.y == j)
                    continue;

                // A diagonal cell is skipped unless all four cells straight beside it (left,
                // right, above and below) are walkable.
                if (node.x != i && node.y != j) {
                    if (!CanWalk(i + 1, j, map) || !CanWalk(i - 1, j, map) || !CanWalk(i, j + 1, map) || !CanWalk(i, j - 1, map))
                        continue;
                }

                int currentG = (i != node.x && j != node.y) ? DIAGONAL_G : DIRECT_G;

                neigbours.Add(new Node(i, j, currentG, goal));
            }
        }

        return neigbours;
    }

    private static bool CanWalk(int x, int y, int[,] map) {
        if (x < 0 || x >= Grid.LOCATION_X_SIZE || y < 0 || y >= Grid.LOCATION_Y_SIZE)
            return false;

        // Cells outside Grid.LOCATION_X_SIZE by Grid.LOCATION_Y_SIZE always block; inside, only
        // Free and OwnAtCraft cells pass.
        return map[x, y] == (int)GridCell.Free || map[x, y] == (int)GridCell.OwnAtCraft;
    }

    private static Node GetNodeWithCoord(int x, int y, List<Node> nodeList) {
        foreach (Node node in nodeList) {
            if (node.x == x && node.y == y)
                return node;
        }

        return null;
    }

    private static bool IsGoal(int x, int y, Vector2 goal) {
        return x == (int)goal.x && y == (int)goal.y;
    }

    private static Node GetNodeWithMinimalF(List<Node> open) {
        Node node = open[0];

        foreach (Node n in open) {
            // The strict comparison keeps the earliest node among equal F values.
            if (n.F < node.F)
                node = n;
        }

        return node;
    }
}
