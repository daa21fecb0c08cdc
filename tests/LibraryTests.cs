// The library list, session details, delete, import from a file and receive over the network.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using State = TorradorClient.NetworkState;

public class LibraryTests : EngineTest
{
    [Fact]
    public void LibraryListsBuiltInAndStoredSessionsWithIcons()
    {
        Store(Sessions);
        StartToMenu();
        Do("click Library");
        Run(0.5f);
        // Built-in sessions come first, then stored ones.
        Assert.Equal(new[] { "Mindless Trance", "Retro Hypno", "Calm" }, Titles());
        SessionContainer calm = Named("Content").transform.GetChild(2).GetComponent<SessionContainer>();
        Assert.Equal("calm.mmmcore", calm.session.filename);
        Assert.False(calm.session.isStandAloneScene);
        // The list icon is the archive's 4-pixel-wide image.
        Assert.Equal(4, calm.transform.Find("Image").GetComponent<Image>().sprite.texture.width);

        // Opening the library a second time lists the same three entries without duplicates.
        Do("click Back to Menu");
        Do("click Library");
        Run(0.5f);
        Assert.Equal(3, Titles().Length);
    }

    [Fact]
    public void OldV1SessionsFolderIsMovedAndListed()
    {
        // Sessions in the old v1Sessions folder are moved into the sessions folder when the
        // library opens, and the old folder is removed.
        Store(Path.Combine(Data, "v1Sessions"));
        StartToMenu();
        Do("click Library");
        Run(0.5f);
        Assert.False(Directory.Exists(Path.Combine(Data, "v1Sessions")));
        Assert.True(File.Exists(Path.Combine(Sessions, "calm.mmmcore")));
        Assert.Contains("Calm", Titles());
    }

    [Fact]
    public void SelectedSessionShowsDetailsAndOverrideTogglesSetGeneralManager()
    {
        Store(Sessions);
        StartToMenu();
        Select("Calm");
        Transform details = Named("SessionMenuRoot").transform;
        Assert.True(details.gameObject.activeSelf);
        Assert.Equal("Calm", Text(details, "Title"));
        Assert.Equal("About Calm", Text(details, "Description"));
        // The details image, 2 pixels high, is a different picture from the list icon.
        Assert.Equal(2, details.Find("Image").GetComponent<Image>().sprite.texture.height);
        // Delete and the override toggle show only for a stored session, and Loop and NoMenu stay
        // hidden until the override is on.
        Assert.True(Named("Delete Button").activeSelf);
        Assert.True(Named("Toggle_Override").activeSelf);
        Assert.False(Named("Toggle_Loop").activeSelf || Named("Toggle_NoMenu").activeSelf);

        Do("click Toggle_Override");
        Assert.True(Named("Toggle_Loop").activeSelf && Named("Toggle_NoMenu").activeSelf);
        Do("click Toggle_Loop");
        Do("click Toggle_NoMenu");
        GeneralManager general = Find<GeneralManager>();
        Assert.True(general.overrideIsSet && general.overrideShouldLoop && general.overrideNoMenu);

        // Selecting a built-in session hides the stored-only controls and clears all three
        // override flags in GeneralManager.
        Do("click Back to Library");
        Select("Retro Hypno");
        Assert.False(Named("Delete Button").activeSelf || Named("Toggle_Override").activeSelf);
        Assert.False(general.overrideIsSet || general.overrideShouldLoop || general.overrideNoMenu);
    }

    [Fact]
    public void DeleteRemovesSessionFilesAndRaisesBothEvents()
    {
        Store(Sessions);
        StartToMenu();
        // events counts OnDeleteStart in slot 0 and OnDeleteFinished in slot 1.
        int[] events = Count(Named("DeleteMenuRoot").GetComponent<SessionDeleteInfoPresenter>());
        Select("Calm");
        Do("click Delete Button");
        Assert.Equal("Calm", Text(Named("DeleteMenuRoot").transform, "Title"));
        Do("click Delete");
        // Delete removes both the .mmmcore file and the session folder beside it, and the list
        // then holds only the built-ins.
        Assert.False(File.Exists(Path.Combine(Sessions, "calm.mmmcore")));
        Assert.False(Directory.Exists(Path.Combine(Sessions, "calm")));
        Assert.Equal(new[] { 1, 1 }, events);
        Assert.Equal(new[] { "Mindless Trance", "Retro Hypno" }, Titles());
    }

    [Fact]
    public void DeleteKeepsFilesWhenNotBothThere()
    {
        Store(Sessions);
        Directory.Delete(Path.Combine(Sessions, "calm"), true);
        StartToMenu();
        int[] events = Count(Named("DeleteMenuRoot").GetComponent<SessionDeleteInfoPresenter>());
        Select("Calm");
        Do("click Delete Button");
        Do("click Delete");
        // With the folder already gone, the file is kept, yet both events are raised and the
        // library is shown again.
        Assert.True(File.Exists(Path.Combine(Sessions, "calm.mmmcore")));
        Assert.Equal(new[] { 1, 1 }, events);
        Assert.True(Named("LibraryMenuRoot").activeSelf);

        // no library folder at all: started, never finished
        Run(0.5f);
        Do("click Calm");
        Do("click Delete Button");
        Directory.Delete(Sessions, true);
        Do("click Delete");
        // Only the start event is counted, and the delete menu stays open.
        Assert.Equal(new[] { 2, 1 }, events);
        Assert.True(Named("DeleteMenuRoot").activeSelf);
    }

    [Fact]
    public void ImportsChosenFileAndReportsUnreadableOne()
    {
        string plain = Path.Combine(Data, "plain.torrador"), bad = Path.Combine(Data, "bad.torrador");
        File.WriteAllBytes(plain, SessionFiles.Archive(SessionFiles.New("Calm"), "calm"));
        File.WriteAllText(bad, "not a zip");
        StartToMenu();
        Do("click Import");
        Assert.True(Named("File Chooser").activeSelf);
        Assert.False(Named("Status").activeSelf);
        // choose passes the path to the open file chooser; a readable archive reports success,
        // hides the chooser and unpacks its files, such as calm/audio.wav.
        Do("choose " + plain);
        Assert.Equal("Status: Done. Session added successfully", Text(Named("ImportMenuRoot").transform, "Status"));
        Assert.False(Named("File Chooser").activeSelf);
        Assert.True(File.Exists(Path.Combine(Sessions, "calm", "audio.wav")));

        Do("click Back from Import");
        Do("click Import");
        Do("choose " + bad);
        // A file that is not a zip reports a read error, and the library afterwards still holds
        // Calm only once.
        Assert.Equal("Status: Opening file failed, error while reading file", Text(Named("ImportMenuRoot").transform, "Status"));
        Do("click Back from Import");
        Do("click Library");
        Run(0.5f);
        Assert.Equal(new[] { "Mindless Trance", "Retro Hypno", "Calm" }, Titles());
    }

    [Fact]
    public void ImportsFinalizedFileAndRemovesItsTemporaryFiles()
    {
        string file = Path.Combine(Data, "final.torrador");
        File.WriteAllBytes(file, SessionFiles.Finalized(SessionFiles.New("Secret"), "secret"));
        StartToMenu();
        Do("click Import");
        Do("choose " + file);
        Assert.Equal("Status: Done. Session added successfully", Text(Named("ImportMenuRoot").transform, "Status"));
        // After importing a finalized file, only secret.mmmcore stays at the top of the sessions
        // folder, and its content, such as sublimpics/a.png, is unpacked.
        Assert.Equal(new[] { "secret.mmmcore" }, Directory.GetFiles(Sessions).Select(Path.GetFileName));
        Assert.True(File.Exists(Path.Combine(Sessions, "secret", "sublimpics", "a.png")));

        Do("click Back from Import");
        Do("click Import");
        File.WriteAllBytes(file, SessionFiles.Finalized(SessionFiles.New("Secret"), "other", new byte[32])); // not made with its key
        Do("choose " + file);
        // A file not finalized with the expected key records exactly one CryptographicException;
        // clearing Host.Errors keeps it from counting against the test, and Secret from the first
        // import stays listed.
        Assert.IsType<System.Security.Cryptography.CryptographicException>(Assert.Single(Host.Errors));
        Host.Errors.Clear();
        Do("click Back from Import");
        Do("click Library");
        Run(0.5f);
        Assert.Contains("Secret", Titles());
    }

    [Fact]
    public void ReceivesSessionFromTransferPeer()
    {
        Receive(SessionFiles.Archive(SessionFiles.New("Calm"), "calm", 30), client =>
        {
            // The state returns to None once the transfer has finished, which RunWhile waits for.
            RunWhile(() => client.currentState != State.None);
            Assert.StartsWith("Download complete, session added successfully\nLocal IP: 127.0.0.1", client.StatusText.text);
            // Progress lines print a percentage with a decimal part while downloading.
            Assert.Matches(@"\[Transfer Status\] downloading file: [1-9][0-9]?\.[0-9]+%", Output);
            Assert.True(File.Exists(Path.Combine(Sessions, "calm.mmmcore")));
            // The received temporary TransmittableSession.torrador is removed once the session has
            // been added.
            Assert.False(File.Exists(Path.Combine(Data, "TransmittableSession.torrador")));
        });
    }

    [Fact]
    public void RefusesOldFileAndRemovesIt()
    {
        Receive(SessionFiles.OldArchive("old"), client =>
        {
            RunWhile(() => client.currentState != State.None);
            // A major version of 1 is refused, and both the temporary file and any unpacked folder
            // are removed.
            Assert.StartsWith("Download failed: Major version should NOT be 1, it is 1\n", client.StatusText.text);
            Assert.False(File.Exists(Path.Combine(Data, "TransmittableSession.torrador")));
            Assert.False(Directory.Exists(Path.Combine(Sessions, "old")));
        });
    }

    [Fact]
    public void SearchIsResentWhileNoSenderAnswers()
    {
        using UdpClient silent = new UdpClient(0);
        StartToMenu();
        TorradorClient client = Named("ReceiveMenuRoot").GetComponent<TorradorClient>();
        // The receiver searches on the port of a UDP socket that never answers.
        client.fileTransferServer.Port = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
        client.TimeForResendingServerSearch = 1;
        Do("click Receive");
        Assert.StartsWith("Searching ...\n", client.StatusText.text);
        // Datagrams drains the socket each time, so each assert counts only the datagrams sent
        // since the last one: one search at the start and one more per second while
        // TimeForResendingServerSearch is 1.
        Assert.Equal(1, Datagrams(silent));
        Run(1);
        Assert.Equal(1, Datagrams(silent));
        Run(1);
        Assert.Equal(1, Datagrams(silent));
        // With no answer the client stays in Searching.
        Assert.Equal(State.Searching, client.currentState);
    }

    [Fact]
    public void DisablingAbortsDownloadInProgress()
    {
        // 4 MiB of random bytes make a transfer long enough to interrupt partway.
        byte[] big = new byte[4 << 20];
        new System.Random(1).NextBytes(big);
        Receive(big, client =>
        {
            RunWhile(() => client.fileTransferServer.GetCurrentPartialProgress() == 0);
            // The transfer is caught between 0.1% and 50% of the file.
            Assert.InRange(client.fileTransferServer.GetCurrentPartialProgress(), 0.001f, 0.5f);
            // Leaving the receive menu aborts at once, clearing the state, current file and
            // progress, and a further second brings no completion.
            Do("click Back from Receive");
            Assert.Equal(State.None, client.currentState);
            Assert.Equal("", client.fileTransferServer.GetCurrentFile());
            Assert.Equal(0, client.fileTransferServer.GetCurrentPartialProgress());
            Run(1);
            Assert.DoesNotContain("Download complete", Output);
        });
    }

    // Serves bytes with the editor's sender (stubs/TransferPeer) on a free port, which the hub's receiver is set to ask,
    // then opens Receive and runs test.
    void Receive(byte[] bytes, Action<TorradorClient> test)
    {
        string file = Path.Combine(Data, "send.torrador");
        File.WriteAllBytes(file, bytes);
        int port;
        // Binding to port 0 gets a free port from the system, which is released again so the peer
        // can take it.
        using (UdpClient probe = new UdpClient(0))
        {
            port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
        CancellationTokenSource stop = new CancellationTokenSource();
        // The peer serves on its own thread until the token is cancelled.
        Thread peer = new Thread(() => TransferPeer.Serve(file, port, stop.Token));
        peer.Start();
        // Gives the peer time to start listening before the hub searches.
        Thread.Sleep(200);
        try
        {
            StartToMenu();
            TorradorClient client = Named("ReceiveMenuRoot").GetComponent<TorradorClient>();
            client.fileTransferServer.Port = port;
            Do("click Receive");
            test(client);
        }
        finally
        {
            // Cancelling and joining in finally stops the peer thread even when the test throws.
            stop.Cancel();
            peer.Join();
        }
    }

    // Frames until running is false.
    static void RunWhile(Func<bool> running)
    {
        // At most 300 frames, so a state that never changes fails the assert below instead of
        // hanging the test.
        for (int i = 0; i < 300 && running(); i++)
        {
            Host.Frame(Program.FrameTime);
        }
        Assert.False(running());
    }

    static int Datagrams(UdpClient socket)
    {
        int count = 0;
        // Reads and discards every waiting datagram, counting them; with none waiting it returns
        // 0.
        for (IPEndPoint from = null; socket.Available > 0; count++)
        {
            socket.Receive(ref from);
        }
        return count;
    }

    // A session as the library keeps it: calm.mmmcore beside calm/.
    static void Store(string folder)
    {
        // Unpacks the archive into the given folder, which leaves calm.mmmcore and the calm folder
        // side by side.
        new ZipArchive(new MemoryStream(SessionFiles.Archive(SessionFiles.New("Calm"), "calm"))).ExtractToDirectory(folder);
    }

    static void Select(string title)
    {
        Do("click Library");
        Run(0.5f);
        Do("click " + title);
    }

    static int[] Count(SessionDeleteInfoPresenter presenter)
    {
        int[] events = new int[2];
        presenter.OnDeleteStart.AddListener(() => events[0]++);
        presenter.OnDeleteFinished.AddListener(() => events[1]++);
        return events;
    }

    static string Text(Transform root, string child) { return root.Find(child).GetComponent<TextMeshProUGUI>().text; }

    static string[] Titles()
    {
        // Takes the first TextMeshProUGUI text of each child of Content, in child order.
        return Named("Content").transform.Cast<Transform>().Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text).ToArray();
    }
}
