/*
 * A mutable float rectangle with an origin and a size, offering overlap and point tests and
 * conversion to Unity's Rect.
 */
using UnityEngine;

public class RefRect {
    public float x;
    public float y;
    public float width;
    public float height;

    public RefRect () {
        this.x = 0;
        this.y = 0;
        this.width = 0;
        this.height = 0;
    }

    public RefRect (float x, float y, float width, float height) {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    /// <summary>
    /// Compares the distance between centres with the summed half sizes on each axis, so touching
    /// counts: (0, 0, 2, 2) and (2, 0, 2, 2) have centres 2 apart against 1 + 1, and overlap.
    /// </summary>
    public bool Overlaps(RefRect other) {
        return (
            Mathf.Abs((this.x + (this.width / 2)) - (other.x + (other.width /2 ))) <= ((this.width / 2) + (other.width / 2)) &&
            Mathf.Abs((this.y + ( this.height / 2)) - (other.y + (other.height / 2))) <= ((this.height / 2) + (other.height / 2))
        );
    }

    /// <summary>
    /// Both edges are inclusive on each axis.
    /// </summary>
    public bool Contains(Vector2 vector) {
        return vector.x >= this.x &&  vector.x <= this.x + this.width && 
                vector.y >= this.y && vector.y <= this.y + this.height;
    }

    public Rect ToRect() {
        return new Rect(this.x, this.y, this.width, this.height);
    }

}
