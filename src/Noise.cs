/*
 * Gives a smoothly changing value in about -1 to 1 by moving a random Perlin sample point
 * diagonally at speed per second.
 */
using UnityEngine;

class Noise
{
    Vector2 seed = new Vector2(Random.value, Random.value);
    float speed;

    public Noise(float speed)
    {
        this.speed = speed;
    }

    public float Update()
    {
        this.seed += Vector2.one * this.speed * Time.deltaTime;
        return Mathf.PerlinNoise(this.seed.x, this.seed.y) * 2f - 1f;
    }
}
