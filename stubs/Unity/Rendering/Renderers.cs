// Stand-in for the Unity engine: Renderer, MeshRenderer and TrailRenderer (hold materials and settings; draw nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        // Materials this renderer made its own copy of; readonly, so Instantiate does not copy it and a clone makes its own copies.
        private readonly HashSet<Material> m_Owned = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] materials = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                materials[0] = value;
                m_Materials = materials;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The renderer's own copy of the first material, made on first use, as in Unity.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; }
        }

        // A new array of the renderer's own copies: writing into the returned array changes nothing, as in Unity.
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    Own(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        private Material Own(int index)
        {
            Material shared = m_Materials[index];
            if (shared == null || m_Owned.Contains(shared))
                return shared;
            Material copy = new Material(shared) { name = shared.name + " (Instance)" };
            m_Owned.Add(copy);
            m_Materials[index] = copy;
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
    }
}
