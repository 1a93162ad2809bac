using UnityEngine;

[System.Serializable]
public class AssemblyData {
    /// <summary>
    /// Saving replaces the array with one sized to the assembly's elements.
    /// </summary>
    public AssemblyElement[] AssemblyElements = new AssemblyElement[100];
}

[System.Serializable]
public class AssemblyElement {
    /// <summary>
    /// The prefab's Resources path, which stays the same from one game session to the next.
    /// </summary>
    public string prefabPath;

    public string Node1Type;
    public string Node2Type;

    public Vector3 Node1Position;
    public Vector3 Node2Position;
}
