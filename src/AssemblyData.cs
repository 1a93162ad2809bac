using UnityEngine;

[System.Serializable]
public class AssemblyData {
    /// <summary>
    /// Capacity caps a save at 100 elements; unused slots are serialized too.
    /// </summary>
    public AssemblyElement[] AssemblyElements = new AssemblyElement[100];
}

[System.Serializable]
public class AssemblyElement {
    public GameObject prefab;

    public string Node1Type;
    public string Node2Type;

    public Vector3 Node1Position;
    public Vector3 Node2Position;
}
