using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

/**
	\class LoadScript
	\brief This class represents the load panel of the GUIScript.  It update a list of files that are available to load and allows the user to select which one to load.
*/
public class LoadScript : MonoBehaviour
{
    //! \var GameObject TextInputBox
    //! \brief Text Input box that shows the name of the file selected to load.
    public GameObject TextInputBox;

    //! \var GameObject ScrollView
    //! \brief Scroll view element that houses the button list.
    public GameObject ScrollView;

    //! \var GameObject FileButtonPrefab
    //! \brief button element to create buttons based upon files
    public GameObject FileButtonPrefab;

    //! \var const int ButtonHeight
    //! \brief number of pixels tall a button is
    private const int ButtonHeight = 60;

    //! \var GameObject canvas
    //! \brief canvas of the scene
    private GameObject canvas;

    //! \var GUIScript GUIScript
    //! \brief gui script of the scene
    private GUIScript gUIScript;

    //! \var List<string> FileNames
    //! \brief list of names of the files in the current selection panel.
    private List<string> FileNames = new List<string>();

    /// <summary>
    /// Runs every time the panel is shown, so the file list is rebuilt from disk on each open
    /// rather than once at startup.
    /// </summary>
    void OnEnable()
    {
        canvas = GameObject.Find("Canvas");
        gUIScript = canvas.GetComponent<GUIScript>();
        UpdateFileList();
    }

    /*
	 * This method updates the list of loadable files from the directory.
	 */
    private void UpdateFileList()
    {
        //Empty all children of the scroll view's content.
        foreach (Transform child in ScrollView.transform.GetChild(0).GetChild(0))
        {
            // Destroy is deferred to the end of the frame, so the old buttons are still children
            // while the new ones are added below. Both sets briefly exist in the same frame.
            Destroy(child.gameObject);
        }

        var ButtonLocal = new Vector2(0, 1);    //Used to position the inital start of the button placement.

        //Grab all files and store them
        DirectoryInfo dir = new DirectoryInfo(Application.persistentDataPath + "/");
        FileInfo[] Files = dir.GetFiles();

        List<FileInfo> SaveFileList = new List<FileInfo>(); //Holds all save files

        SaveFileList.Clear();
        FileNames.Clear();

        //Save the save files to the file list.
        foreach (FileInfo file in Files)
        {
            // The comparison is exact, so only lower-case ".phys" files are listed. FileNames
            // keeps the extension, which is why OnSubmit appends ".phys" before looking up a name.
            if (file.Extension == ".phys")
            {
                SaveFileList.Add(file);
                FileNames.Add(file.Name);
            }
        }

        //Change the size of the scroll window to extent the page based on the number of elements in the list.
        ScrollView.transform.GetChild(0).GetChild(0).gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0, ButtonHeight * SaveFileList.Count);

        //Create a button for each file in the list with the text and position set.
        foreach (FileInfo file in SaveFileList)
        {
            var NewButton = Instantiate(FileButtonPrefab);  //Make a new copy to update.
            // Without a parent under the content object, the anchors below would resolve against
            // the wrong rect.
            NewButton.transform.SetParent(ScrollView.transform.GetChild(0).GetChild(0));    //Place is the child of the scroll/mask/content object, which is positionable in world space.
            NewButton.transform.GetChild(0).gameObject.GetComponent<Text>().text = Path.GetFileNameWithoutExtension(file.Name);  //Update the button text with the name of the file.
            RectTransform rt = NewButton.GetComponent<RectTransform>();
            rt.anchorMax = new Vector2(1, ButtonLocal.y);   //Update the anchor min and max positions of the button/rect transform(and the offset) to position the item.
            // Each button takes an equal share of the content's height. With 4 files the first
            // spans anchors 1.0 to 0.75, the next 0.75 to 0.5, and so on down to 0. This division
            // only runs inside the loop, so an empty list never divides by zero.
            rt.anchorMin = new Vector2(0, (rt.anchorMax.y - (1.0f / SaveFileList.Count)));
            rt.offsetMax = new Vector2(-5, -5);
            rt.offsetMin = new Vector2(5, 5);
            // The lambda captures this iteration's NewButton, so each listener reports its own
            // button.
            NewButton.GetComponent<Button>().onClick.AddListener(() => { OnItemClicked(NewButton); });  //Add a on click listener to the object, calling the OnItemClicked method when clicked.
            // The next button's top anchor is this button's bottom anchor, which stacks the
            // buttons without gaps in directory order.
            ButtonLocal = rt.anchorMin; //update the starting button position for the next button.
        }

    }

    /*
	 * This method is used to accept the load action and load the file seleccted in the text box
	 */
    public void OnSubmit()
    {
        //Grab the text in the text input box
        var TextString = TextInputBox.GetComponent<InputField>().text;

        if (TextString != string.Empty)   //Ensure it isn't the default input
        {
            // Only names that appeared in the last listing are accepted. The text box holds the
            // name without its extension, so the extension is appended here.
            if (FileNames.Contains(TextString + ".phys"))
            {
                // The current assembly is destroyed before the load, so two assemblies never
                // coexist as the main one.
                Destroy(gUIScript.getMainAssembly());
                var LoadedObject = SaveLoadManagement.LoadAssembly(TextString);
                // Connections are rebuilt first, because the later edit-mode call and saving both
                // depend on them.
                LoadedObject.GetComponent<AssemblyManagementScript>().ReconstructConnections();  //After reloading all of the objects in the scene, ensure the connectios are re-established, for saving reasons.

                bool WasInSimulationMode = false;

                // A load is always processed in edit mode. If the GUI was not editing, the
                // assembly is put into edit mode and, after it is registered, the GUI is switched
                // back to simulation.
                LoadedObject.GetComponent<AssemblyManagementScript>().OnEditMode();
                if (!gUIScript.isEditing())	//Ensure the assembly is in edit mode for updating its saveable status.
                {
                    WasInSimulationMode = true;
                }
                gUIScript.setMainAssembly(LoadedObject);
                // The listing is refreshed while the panel is still active, just before it hides
                // itself.
                UpdateFileList(); //Update the file list

                if (WasInSimulationMode)   //Set it back to the mode it was previously (done to double check the assembly is valid).
                {
                    gUIScript.SimulationMode();
                }

                //Reshow specsl nodes on load
                LoadedObject.GetComponent<AssemblyManagementScript>().ShowAllSpecialNodes();

                gameObject.SetActive(false);
            }
            else
            {
                Debug.Log("Error: file does not exist.");
                gUIScript.NotifyUser("Error: file does not exist.");
            }
        }
        else
        {
            Debug.Log("Invalid input");
            gUIScript.NotifyUser("Error: Invalid Input");
        }
    }

    /*
	 * This method is used to cancel the load action.
	 */
    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

    /*
     * In here it detects what button was pressed and readies it to go.
     */
    public void OnItemClicked(GameObject CalledFrom)
    {
        Text ButtonText = CalledFrom.transform.GetChild(0).gameObject.GetComponent<Text>();
        // The button shows the name without its extension, which is the same form OnSubmit
        // expects.
        var FileString = ButtonText.text;    //Update the text input box with the selected file name.
        TextInputBox.GetComponent<InputField>().text = FileString;
    }



}
