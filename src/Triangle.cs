/*
 * Value type holding three integer point indices of a triangle.
 */
using UnityEngine;

struct Triangle
{
    public int p1;
    public int p2;
    public int p3;

    public Triangle(int point1, int point2, int point3)
    {
        p1 = point1;
        p2 = point2;
        p3 = point3;
    }
}
