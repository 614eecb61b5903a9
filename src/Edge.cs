/*
 * Undirected edge between two point indices, where Equals treats (a, b) and (b, a) as the same
 * edge.
 */
using UnityEngine;

class Edge
{
    public int p1;
    public int p2;

    public Edge(int point1, int point2)
    {
        p1 = point1;
        p2 = point2;
    }

    public Edge() : this (0, 0){}

    public bool Equals(Edge other)
    {
        return (p1 == other.p2 && p2 == other.p1) || (p1 == other.p1 && p2 == other.p2);
    }
}
