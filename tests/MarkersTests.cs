/*
 * Unit tests for the marker and scene lists of the clip editor. They use a stub snapshot that
 * returns fixed marker positions, durations and property XML, and a stub engine that records each
 * command it executes. Lists are filled through MarkersCommandsHandler.UpdateList, and the tests
 * then check the events the lists raise when markers or scenes are previewed, committed, selected
 * or deleted, and the commands MarkersCommandsHandler.ModifyMarker sends.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Xunit;

public class MarkersTests
{
    /// <summary>
    /// Stub snapshot: marker i is the tuple at index i, as (position, duration, property XML);
    /// GetMarkerProperty ignores the name it is given and always returns the tuple's third item,
    /// which may be null.
    /// </summary>
    class Snapshot : IObjectSnapshot
    {
        public List<Tuple<double, double, string>> Markers = new List<Tuple<double, double, string>>();
        /// <summary>
        /// A fresh ID on every read, so no test may compare two snapshot IDs.
        /// </summary>
        public ID ObjectId { get { return new ID(); } }
        public uint GetNumberOfMarkers() { return (uint)Markers.Count; }
        public MTime GetMarkerPosition(uint i) { return Markers[(int)i].Item1; }
        public MTime GetMarkerDuration(uint i) { return Markers[(int)i].Item2; }
        public string GetMarkerProperty(uint i, string name) { return Markers[(int)i].Item3; }
        public string GetMetadata(string name) { return null; }
        public bool Is<T>() where T : class { return this is T; }
        public T As<T>() where T : class { return this as T; }
    }

    /// <summary>
    /// Stub command that only holds the values MarkersCommandsHandler writes into it, so tests can
    /// read them back after execution.
    /// </summary>
    class ModifyCommand : IObjectModifyMarkerCommand
    {
        public uint Index { get; set; }
        public MTime NewPosition { get; set; }
        public MTime NewDuration { get; set; }
        public string NewProperty { get; set; }
        public bool Simulate { get; set; }
        public bool CanDo() { return true; }
        public void SetObject(ID objectId) { }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) { return true; }
        public void Execute(object parameter) { }
    }

    /// <summary>
    /// Stub engine: TryLockContext answers with Lock, so setting Lock to false makes any later lock
    /// attempt fail; Execute appends every command to Executed in call order.
    /// </summary>
    class Engine : ICommandRegistry, ICommandSequence
    {
        public bool Lock = true;
        public List<System.Windows.Input.ICommand> Executed = new List<System.Windows.Input.ICommand>();
        public event EventHandler<CommandExecutingEventArgs> CommandExecuting;
        public event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        public void CancelSimulation() { }
        /// <summary>
        /// Every CreateCommand yields a new ModifyCommand, so a request for any other command type
        /// gets null from the as cast.
        /// </summary>
        public T CreateCommand<T>() where T : class, ICommand { return new ModifyCommand() as T; }
        public bool TryLockContext(System.Windows.Input.ICommand command, int timeout) { return Lock; }
        public bool CanExecute(System.Windows.Input.ICommand command) { return true; }
        public bool Execute(System.Windows.Input.ICommand command) { Executed.Add(command); return true; }
        public void ExecuteAsync(System.Windows.Input.ICommand command, object callback, object state) { }
        public uint UndoCount { get { return 0; } }
        public void Wind(int steps) { }
    }

    /// <summary>
    /// Builds a MarkerList the same way production code fills one, from a stub snapshot holding the
    /// given markers.
    /// </summary>
    static MarkerList Fill(params Tuple<double, double, string>[] markers)
    {
        var snap = new Snapshot();
        snap.Markers.AddRange(markers);
        var list = new MarkerList();
        MarkersCommandsHandler.UpdateList(snap, list);
        return list;
    }

    /// <summary>
    /// Attribute values are XML-decoded: "&amp;amp;" becomes "&amp;" and the encoded name escape
    /// "_x0020_" becomes a space. A null property gives an empty title and colour 0, and each item
    /// keeps its snapshot index. MarkersUpdated fires once for the whole fill, not once per marker.
    /// </summary>
    [Fact]
    public void UpdateListReadsTheMarkersOfTheSnapshot()
    {
        var snap = new Snapshot();
        snap.Markers.Add(Tuple.Create(2.0, 1.0, "<Properties Comment=\"a &amp; b\" Title=\"Scene_x0020_one\" Color=\"3\"></Properties>"));
        snap.Markers.Add(Tuple.Create(5.0, 0.0, (string)null));
        var list = new MarkerList();
        int updated = 0;
        list.MarkersUpdated += () => updated++;

        MarkersCommandsHandler.UpdateList(snap, list);

        Assert.Equal(1, updated);
        Assert.Equal(2, list.Count);
        Assert.Equal("Scene one", list[0].Title);
        Assert.Equal("a & b", list[0].Comment);
        Assert.Equal(3, list[0].MarkerColor);
        Assert.Equal(new MTime(2.0), list[0].StartTime);
        Assert.Equal("", list[1].Title);
        Assert.Equal(0, list[1].MarkerColor);
        Assert.Equal(1, list[1].ItemIndex);
    }

    /// <summary>
    /// A property element with no Color attribute makes UpdateList throw ArgumentNullException
    /// instead of defaulting the colour.
    /// </summary>
    [Fact]
    public void MarkerPropertiesWithoutAColourAreRefused()
    {
        Assert.Throws<ArgumentNullException>(() => Fill(Tuple.Create(1.0, 0.0, "<Properties Title=\"x\"></Properties>")));
    }

    /// <summary>
    /// Valid only for an index in [0, Count) with a non-negative position and duration; position 0
    /// itself is accepted.
    /// </summary>
    [Fact]
    public void OnlyExistingMarkersTakeATimeThatIsNotNegative()
    {
        MarkerList list = Fill(Tuple.Create(1.0, 0.0, (string)null));
        Assert.True(list.CanModifyMarker(0, new MTime(0), new MTime(0)));
        Assert.False(list.CanModifyMarker(1, new MTime(1), new MTime(0)));
        Assert.False(list.CanModifyMarker(-1, new MTime(1), new MTime(0)));
        Assert.False(list.CanModifyMarker(0, new MTime(-0.5), new MTime(0)));
        Assert.False(list.CanModifyMarker(0, new MTime(1), new MTime(-1)));
    }

    /// <summary>
    /// A preview (commit false) of marker 1 at 6 s is followed by a cancel, which resends the
    /// original 4 s with commit false. After a committed move to 7 s, cancel sends nothing, so the
    /// expected sequence is 1@6/2, 1@4/2, 1@7/2!.
    /// </summary>
    [Fact]
    public void CancelPutsThePreviewedMarkerBackUntilAChangeIsCommitted()
    {
        MarkerList list = Fill(Tuple.Create(1.0, 0.0, (string)null), Tuple.Create(4.0, 2.0, (string)null));
        var sent = new List<string>();
        list.ModifyMarker += (i, title, pos, dur, comment, color, commit) => sent.Add(i + "@" + pos + "/" + dur + (commit ? "!" : ""));

        list.SetModifyMarker(1, "", new MTime(6), new MTime(2), "", 0, false);
        list.CancelModifyMarker(new MTime(4));
        list.SetModifyMarker(1, "", new MTime(7), new MTime(2), "", 0, true);
        list.CancelModifyMarker(new MTime(4));

        Assert.Equal(new[] { "1@6/2", "1@4/2", "1@7/2!" }, sent);
    }

    /// <summary>
    /// Deleting with nothing selected raises no event. Selecting marker 1 deselects marker 0, so
    /// only index 1 is deleted.
    /// </summary>
    [Fact]
    public void DeleteGoesToTheOneSelectedMarker()
    {
        MarkerList list = Fill(Tuple.Create(1.0, 0.0, (string)null), Tuple.Create(4.0, 0.0, (string)null));
        var deleted = new List<int>();
        list.DeleteMarker += deleted.Add;

        list.DeleteSelectedMarker();
        list[0].Select();
        list[1].Select();
        list.DeleteSelectedMarker();

        Assert.False(list[0].IsSelected);
        Assert.Equal(new[] { 1 }, deleted);
    }

    /// <summary>
    /// Publishing the engine as ICommandRegistry makes it reachable by ModifyMarker; the finally
    /// unpublishes it so other tests do not see the stub.
    /// </summary>
    [Fact]
    public void ModifyMarkerRewritesThePropertiesOnlyWhenTheyChange()
    {
        MarkerList list = Fill(Tuple.Create(1.0, 0.0, "<Properties Comment=\"c\" Title=\"t\" Color=\"2\"></Properties>"));
        var engine = new Engine();
        PublicInterface.Publish<ICommandRegistry>(engine);
        try
        {
            // Same title, comment and colour as the marker, with commit false: a simulated command
            // whose NewProperty stays null because nothing changed.
            MarkersCommandsHandler.ModifyMarker(engine, new Snapshot(), list[0], "t", new MTime(3), new MTime(1), "c", 2, false);
            // Changed text with commit true: a real command whose property XML escapes "<" and ">"
            // in the comment and the space in the title.
            MarkersCommandsHandler.ModifyMarker(engine, new Snapshot(), list[0], "a b", new MTime(3), new MTime(1), "<c>", 2, true);
            // With the lock refused, the third call executes nothing, which is why exactly two
            // commands are recorded.
            engine.Lock = false;
            MarkersCommandsHandler.ModifyMarker(engine, new Snapshot(), list[0], "t", new MTime(3), new MTime(1), "c", 2, true);
        }
        finally
        {
            PublicInterface.Unpublish<ICommandRegistry>();
        }

        var preview = (ModifyCommand)engine.Executed[0];
        var commit = (ModifyCommand)engine.Executed[1];
        Assert.Equal(2, engine.Executed.Count);
        Assert.True(preview.Simulate);
        Assert.Null(preview.NewProperty);
        Assert.Equal(new MTime(3), preview.NewPosition);
        Assert.False(commit.Simulate);
        Assert.Equal("<Properties Comment=\"&lt;c&gt;\" Title=\"a_x0020_b\" Color=\"2\"></Properties>", commit.NewProperty);
    }

    /// <summary>
    /// Items 0 and 4 are sentinels at minus and plus infinity. The list has an offset of 10 s, so
    /// scene 2 (14 to 20 s on the timeline) reports a start of 4 and a duration of 6, and
    /// ConvertPosition(2, false) adds the offset back to give 12.
    /// </summary>
    [Fact]
    public void DeleteSelectedScenesGoesFromTheBackAndSkipsTheSentinels()
    {
        var scenes = new ScenesList();
        scenes.Offset = new MTime(10);
        scenes.UpdateScenes(new List<ScenesListItem> {
            new ScenesListItem(scenes, 0, MTime.MInfinity, MTime.MInfinity, false),
            new ScenesListItem(scenes, 1, new MTime(10), new MTime(14), false),
            new ScenesListItem(scenes, 2, new MTime(14), new MTime(20), false),
            new ScenesListItem(scenes, 3, new MTime(20), new MTime(25), false),
            new ScenesListItem(scenes, 4, MTime.PInfinity, MTime.PInfinity, false) });
        var deleted = new List<int>();
        var hidden = new List<string>();
        scenes.DeleteScene += deleted.Add;
        scenes.NewHiddenScene += (i, h) => hidden.Add(i + ":" + h);

        // Selects every item except 2, sentinels included. Only 3 and then 1 are deleted, from the
        // back so earlier indices stay valid.
        foreach (ScenesListItem item in scenes)
            item.IsSceneSelected = item.Idx != 2;
        scenes.DeleteSelectedScenes();
        scenes[2].SetNewIsHidden(true);

        Assert.Equal(new[] { 3, 1 }, deleted);
        Assert.Equal(new[] { "2:True" }, hidden);
        Assert.Equal(4.0, scenes[2].StartTime);
        Assert.Equal(6.0, scenes[2].Duration);
        Assert.Equal(new MTime(12), scenes.ConvertPosition(new MTime(2), false));
    }
}
