// Stands in for the file-browser plug-in's FileChooser component. There is no browser here: the host
// calls callbackYes with the path the user chose.
using System;
using UnityEngine;

public class FileChooser : MonoBehaviour
{
    // Called with the chosen file's path when the user confirms ("Yes"/"Open").
    public Action<string> callbackYes;
}
