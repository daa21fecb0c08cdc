/*
 * Downloads one session file over the local network and imports it, driven by a state machine
 * stepped in Update. OnEnable removes any leftover download, derives a broadcast address and
 * starts searching. Searching rebroadcasts until FileTransferServer reports a server,
 * TryingToDownload waits for the transfer to start on the expected file, and Downloading reports
 * progress until the file is complete. The file is then imported according to its major version
 * and deleted, and the state returns to None, so another download needs the component re-enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TorradorClient : MonoBehaviour
{
    /// <summary>
    /// Connected is never assigned in this class.
    /// </summary>
    public enum NetworkState
    {
        None,
        Searching,
        TryingToDownload,
        Connected,
        Downloading
    }

    public FileTransferServer fileTransferServer;
    public float timer;
    public TextMeshProUGUI StatusText;
    public string Port = "47111";
    public NetworkState currentState = NetworkState.None;
    public float TimeForResendingServerSearch = 5;
    public string broadcastIp;

    /// <summary>
    /// The two halves of StatusText; each update replaces one half and redraws both.
    /// </summary>
    string transmissionStatusText = string.Empty;
    string networkStatusText = string.Empty;

    string version1PathSuffix = ".v1Sessions";


    // Use this for initialization
    void OnEnable()
    {
        // A leftover file from an earlier run is removed, so only a freshly downloaded file is
        // read later.
        if (File.Exists(Application.persistentDataPath + "/TransmittableSession.torrador"))
        {
            File.Delete(Application.persistentDataPath + "/TransmittableSession.torrador");
        }

        // Keeps the first three octets of the local address and sets the last one to 255, the
        // broadcast address of a /24 network. The address is expected to have four dotted parts.
        string[] ipAdr = Network.player.ipAddress.Split('.');
        broadcastIp = ipAdr[0] + "." + ipAdr[1] + "." + ipAdr[2] + ".255";
        UpdateNetworkStatus("Local IP: " + Network.player.ipAddress + "; Broadcast IP: " + broadcastIp);
        SearchForServer();
    }

    private void OnDisable()
    {
        // Stops the state machine and aborts any transfer in progress.
        currentState = NetworkState.None;
        fileTransferServer.AbortDownloadInProgress();
    }


    void SearchForServer()
    {
        ServerSearchBroadcast();
        currentState = NetworkState.Searching;
        UpdateTransmissionStatus("Searching ...");
    }

    private void UpdateStatusText()
    {
        if (StatusText == null)
        {
            return;
        }
        else
        {
            StatusText.text = transmissionStatusText + "\n" + networkStatusText;
        }
    }

    private void UpdateNetworkStatus(string status)
    {
        networkStatusText = status;
        UpdateStatusText();
    }
    private void UpdateTransmissionStatus(string status)
    {
        transmissionStatusText = status;
        UpdateStatusText();
    }

    void ServerSearchBroadcast()
    {
        // Restarts the resend countdown each time a search is sent.
        timer = TimeForResendingServerSearch;
        fileTransferServer.CheckServerStatus(broadcastIp);
    }

    void Update()
    {

        switch (currentState)
        {
            case NetworkState.None:
                break;
            case NetworkState.Searching:
                // check any incoming connections
                List<string> servers = fileTransferServer.GetServerList();
                // The first server found triggers a request for the session file; the list
                // contents are not otherwise used here.
                if (servers.Count > 0)
                {
                    Debug.Log(servers.Count);
                    currentState = NetworkState.TryingToDownload;
                    fileTransferServer.RequestFile(int.MaxValue, "TransmittableSession.torrador", string.Empty);
                    UpdateTransmissionStatus("Trying to download session ..");
                }
                else
                {
                    // Example: with the default of 5 s, a new broadcast goes out about every 5 s
                    // until a server appears.
                    timer -= Time.deltaTime;
                    if (timer <= 0)
                    {
                        ServerSearchBroadcast();
                    }
                }
                break;
            case NetworkState.TryingToDownload:
                // Moves on only once the transfer reports this exact file name as current.
                if ("TransmittableSession.torrador".Equals(fileTransferServer.GetCurrentFile()))
                {
                    currentState = NetworkState.Downloading;
                }
                break;
            case NetworkState.Downloading:
                string currentFile = fileTransferServer.GetCurrentFile();
                float progress = fileTransferServer.GetCurrentPartialProgress();
                Debug.Log("downloading file: " + progress);
                // Above 99% the text goes back to the waiting message instead of showing a
                // percentage.
                if (progress > 0.99f)
                {
                    UpdateTransmissionStatus("Trying to download session ....");
                }
                else
                {
                    // Example: a progress of 0.42 shows as 42%.
                    UpdateTransmissionStatus("downloading file: " + progress * 100 + "%");
                }

                // Completion means no file is current and progress has reached 1.
                if (string.IsNullOrEmpty(currentFile) && progress >= 1.0f)
                {
                    Debug.Log("Download FINISHED!!!");
                    UpdateTransmissionStatus("Download complete, working...");
                    string filePathToRead = Application.persistentDataPath + "/TransmittableSession.torrador";
                    string majorVersionFromFile = TorradorFileHandler.GetFileMajorVersion(filePathToRead);

                    currentState = NetworkState.None;
                    // For version 1 files, the status reports version 1 as a failure. The file at
                    // the path plus the v1 suffix is then unpacked in v1 mode and, if that works,
                    // rewritten as a regular file at the download path using the persistence
                    // manager's script collection.
                    if ("1".Equals(majorVersionFromFile))
                    {
                        UpdateTransmissionStatus(string.Format("Download failed: Major version should NOT be 1, it is {0}", majorVersionFromFile));

                        // a v1 file is loaded specially, then saved again as a regular file

                        bool wasV1Handled = TorradorFileHandler.UnzipTemporaryFile(filePathToRead + version1PathSuffix, version1: true);

                        if (wasV1Handled)
                        {
                            string oldFilePath = filePathToRead + version1PathSuffix;

                            var persistMgr = FindObjectOfType<TorradorPersistenceManager>();
                            var scriptCollection = persistMgr.GetScriptCollection();

                            bool wasSaved = TorradorFileHandler.WriteNewFileWithDataAndMediaFrom(scriptCollection, oldFilePath, filePathToRead);

                            if (!wasSaved)
                            {
                                Debug.LogError("I dunno");
                            }
                        }

                    }
                    // Version 2 files are unpacked directly; any other version is neither imported
                    // nor reported.
                    if ("2".Equals(majorVersionFromFile))
                    {
                        if (TorradorFileHandler.UnzipTemporaryFile(filePathToRead))
                        {
                            UpdateTransmissionStatus("Download complete, session added successfully");
                        }
                        else
                        {
                            UpdateTransmissionStatus("Download failed, error in reading file");
                        }

                    }
                    // The download is deleted in every completed case, whatever the version
                    // result.
                    File.Delete(Application.persistentDataPath + "/TransmittableSession.torrador");
                }
                break;

            case NetworkState.Connected:
                break;
            default:
                // Reached only if currentState holds a value outside the enum.
                throw new ArgumentOutOfRangeException();
        }
    }
}
