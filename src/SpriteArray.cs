/*
 * Wraps a sprite array as an asset that can be indexed, measured and enumerated directly. Both
 * enumerators hand off to the array, so iteration follows array order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELROREN
{
    [CreateAssetMenu(menuName = "ScriptableObjects/SpriteArray")]
    public class SpriteArray : ScriptableObject, IEnumerable<Sprite>
    {
        public Sprite[] sprites;

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<Sprite>)sprites).GetEnumerator();
        }

        public int Length
        {
            get { return sprites.Length; }
        }

        public Sprite this[int i]
        {
            // An index out of range throws, just as the underlying array does.
            get { return sprites[i]; }
        }

        public IEnumerator<Sprite> GetEnumerator()
        {
            return ((IEnumerable<Sprite>)sprites).GetEnumerator();
        }
    }
}
