/*
 * Saves the main assembly as JSON in a ".phys" file under Application.persistentDataPath and
 * builds it again from such a file. Saving turns each child of the main assembly into an
 * AssemblyElement holding a prefab path, two node types and two world node positions. Loading
 * instantiates a fresh MainAssembly prefab and hands it to GUIScript. It then re-creates each
 * element from Resources, places its nodes, restores their types and lets the element's own script
 * rebuild its geometry.
 */
using System;
using System.IO;
using UnityEngine;

public static class SaveLoadManagement
{
    /// <summary>
    /// The name is used as given with ".phys" appended, and a StreamWriter opened on an existing
    /// path overwrites that file.
    /// </summary>
    public static void SaveAssembly(GameObject MainAssemblyObject, string fileName) {
        AssemblyData data = ConvertToSerializableClass(MainAssemblyObject);
        string jsonString = JsonUtility.ToJson(data);

        StreamWriter streamWriter = new StreamWriter(Application.persistentDataPath + "/" + fileName + ".phys");

        streamWriter.Write(jsonString);
        streamWriter.Close();
    }

    public static GameObject LoadAssembly(string fileName) {
        // A missing file makes the StreamReader constructor throw, and nothing here catches it.
        StreamReader streamReader = new StreamReader(Application.persistentDataPath + "/" + fileName + ".phys");
        string jsonString = streamReader.ReadToEnd();
        streamReader.Close();
        AssemblyData data = JsonUtility.FromJson<AssemblyData>(jsonString);
        return ConvertFromSerializableClass(data);
    }

    private static AssemblyData ConvertToSerializableClass(GameObject Assy) {
        AssemblyData newAssemblyData = new AssemblyData();
        // The array is sized to the child count, so each child fills exactly one slot, in
        // hierarchy order.
        newAssemblyData.AssemblyElements = new AssemblyElement[Assy.transform.childCount];
        int count = 0;

        //Foreach item in Transform, must contain node connection script
        foreach (Transform item in Assy.transform) {//foreach structure element object in Main Assembly
            NodeConnectionScript ncs = item.GetComponent<NodeConnectionScript>();

            AssemblyElement newAssemblyElement = new AssemblyElement();

            // The names rely on the "(Clone)" suffix Unity gives instantiated prefabs, so a
            // renamed child falls into the unknown branch.
            if (item.name == "Structure Element(Clone)")
                newAssemblyElement.prefabPath = "Prefabs/Structure Element";
            else if(item.name == "Projectile(Clone)")
                newAssemblyElement.prefabPath = "Prefabs/Projectile";
            else if(item.name == "Track(Clone)")
                newAssemblyElement.prefabPath = "Prefabs/Track";
            else {
                // An unknown kind leaves prefabPath empty, and loading skips such entries.
                Debug.Log("Add alternative conditions here");
            }


            //fill in the assemblyData file
            newAssemblyElement.Node1Type = ncs.GetNodeType(ncs.NodeObj01);
            newAssemblyElement.Node2Type = ncs.GetNodeType(ncs.NodeObj02);

            // World positions are stored, and loading writes them back as world positions.
            newAssemblyElement.Node1Position = ncs.NodeObj01.transform.position;
            newAssemblyElement.Node2Position = ncs.NodeObj02.transform.position;

            newAssemblyData.AssemblyElements[count] = newAssemblyElement;
            count++;
        }//end foreach structElement

        return newAssemblyData;
    }

    /// <summary>
    /// Entries with no prefab path are skipped.
    /// </summary>
    private static GameObject ConvertFromSerializableClass(AssemblyData mainAssy) {
        //Create Main assembly
        GameObject mainAssemblyObject = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/MainAssembly") as GameObject);
        // The name must be set before any element is created, because StructEleScript.OnEnable
        // looks the assembly up by the name "MainAssembly".
        mainAssemblyObject.name = "MainAssembly";

        //set the main assembly object to the gui script
        GUIScript gUIScript = GameObject.Find("Canvas").GetComponent<GUIScript>();
        // Registered before elements are created, because ProjectileScript.OnEnable asks GUIScript
        // for the main assembly while being instantiated.
        gUIScript.setMainAssembly(mainAssemblyObject);

        //instantiate and save all objects in the assemblyData class
        foreach (AssemblyElement item in mainAssy.AssemblyElements) {
            if (!string.IsNullOrEmpty(item.prefabPath)) {
                // A failure is caught per element: the user is notified, any part already built
                // stays in the scene, and the loop continues with the next element.
                try {
                    // Instantiate runs the element's OnEnable at once, before it is parented and
                    // before its nodes are placed.
                    GameObject newGameObject = UnityEngine.Object.Instantiate(Resources.Load(item.prefabPath) as GameObject);

                    //Set Transform
                    newGameObject.transform.parent = mainAssemblyObject.transform;

                    //Connect the Nodes using the NCS
                    NodeConnectionScript ncs = newGameObject.GetComponent<NodeConnectionScript>();
                    // Because a ProjectileScript recorded the prefab's node positions in OnEnable,
                    // these new positions make node 1 count as moved. Its UpdateLocalPosition then
                    // lines node 2 up 0.5 along z from node 1.
                    ncs.NodeObj01.transform.position = item.Node1Position;
                    ncs.NodeObj02.transform.position = item.Node2Position;

                    ncs.setTempNodeType(ncs.NodeObj01, item.Node1Type);
                    ncs.setTempNodeType(ncs.NodeObj02, item.Node2Type);

                    //Trigger script updates
                    ncs.OnObjectLoaded();

                    //Add to the assembly management script's data frame
                    mainAssemblyObject.GetComponent<AssemblyManagementScript>().AddSceneObject(newGameObject);

                    // The matching script is chosen by clone name, and each one rebuilds its
                    // rectangle from the node positions just set.
                    if (newGameObject.name == "Structure Element(Clone)") {
                        StructEleScript structEleScript = newGameObject.GetComponent<StructEleScript>();
                        structEleScript.UpdateLocalPosition();
                    }
                    else if (newGameObject.name == "Projectile(Clone)") {
                        ProjectileScript projectileScript = newGameObject.GetComponent<ProjectileScript>();
                        projectileScript.UpdateLocalPosition();
                    }
                    else if (newGameObject.name == "Track(Clone)") {
                        TrackScript trackScript = newGameObject.GetComponent<TrackScript>();
                        trackScript.UpdateLocalPosition();
                    }
                    else {
                        Debug.Log("Fatal Error: Assembly Element Script Not found.");
                    }
                }
                catch {
                    gUIScript.NotifyUser("Error: Unable to load assembly. Incompatable version.");
                }
            }
            else {

            }
        }

        return mainAssemblyObject;
    }
}
