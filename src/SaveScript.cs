/*
 * Drives the save dialog. On enable it lists every ".phys" file in the persistent data folder as a
 * button in the scroll view. Clicking a button copies that file's name into the input box, and
 * submitting saves the main assembly under the typed name and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

public class SaveScript : MonoBehaviour {

    public GameObject TextInputBox;
    public GameObject ScrollView;
    public GameObject FileButtonPrefab;
    private GameObject canvas;
    private GUIScript gUIScript;

    const int ButtonHeight = 60;

    private void OnEnable() {
        canvas = GameObject.Find("Canvas");
        gUIScript = canvas.GetComponent<GUIScript>();
        UpdateFileList();
    }

    private void UpdateFileList() {
        // ScrollView's first child's first child is the content object that holds the file
        // buttons.
        foreach (Transform item in ScrollView.transform.GetChild(0).GetChild(0)) {
            Destroy(item.gameObject);
        }//clear past list

        Vector2 ButtonLocal = new Vector2(0, 1);

        DirectoryInfo Directory = new DirectoryInfo(Application.persistentDataPath + "/");
        FileInfo[] DirFiles = Directory.GetFiles();
        List<FileInfo> DesiredFiles = new List<FileInfo>();

        DesiredFiles.Clear();
        foreach (FileInfo file in DirFiles) {
            if (file.Extension == ".phys") {
                DesiredFiles.Add(file);
            }
        }
        // The content height is 60 per file, so four files make it 240 tall.
        ScrollView.transform.GetChild(0).GetChild(0).gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(0, ButtonHeight * DesiredFiles.Count);

        foreach (FileInfo file in DesiredFiles) {
            GameObject NewButton = Instantiate(FileButtonPrefab);
            NewButton.transform.SetParent(ScrollView.transform.GetChild(0).GetChild(0));
            NewButton.transform.GetChild(0).gameObject.GetComponent<Text>().text = Path.GetFileNameWithoutExtension(file.Name);
            RectTransform rect = NewButton.GetComponent<RectTransform>();

            // Buttons are stacked from the top by anchors, each taking 1/count of the height. With
            // four files the anchor ranges are 1 to 0.75, then 0.75 to 0.5, and so on.
            rect.anchorMax = new Vector2(1f, ButtonLocal.y);
            rect.anchorMin = new Vector2(0, rect.anchorMax.y-(1f/DesiredFiles.Count));

            // Insets each button 5 units from its anchor box on every side.
            rect.offsetMax = new Vector2(-5, -5);
            rect.offsetMin = new Vector2(5, 5);

            // NewButton is a fresh local in each iteration, so every listener refers to its own
            // button.
            NewButton.GetComponent<Button>().onClick.AddListener(() => OnItemClicked(NewButton));

            ButtonLocal = rect.anchorMin;
        }
    }

    public void OnSubmit() {
        string FileName = TextInputBox.GetComponent<InputField>().text;
        // Only an empty name is rejected, and a name of spaces is saved as it is.
        if (FileName != string.Empty) {
            SaveLoadManagement.SaveAssembly(gUIScript.getMainAssembly(), FileName);
            UpdateFileList();
            gameObject.SetActive(false);
        }else {
            gUIScript.NotifyUser("Error: Invalid Input");
            Debug.Log("Invalid input");
        }
    }

    public void OnCancel() {
        gameObject.SetActive(false);
    }

    public void OnItemClicked (GameObject CalledFrom) {
        string item = CalledFrom.transform.GetChild(0).gameObject.GetComponent<Text>().text;
        TextInputBox.GetComponent<InputField>().text = item;
    }
}
