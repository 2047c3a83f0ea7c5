/*
 * Tests the change-notification helpers. PropertyChangeListener and CollectionChangeListener turn
 * nested changes into dotted paths, with "[]" for collection items, and drop their subscriptions
 * when disposed. ObservableRangeCollection raises one Reset per range call. The tests also cover
 * the Result types, Range validity and Unix timestamp conversion.
 */
using System.Collections.Specialized;
using Zensalor.Core;
using Zensalor.Core.Analysis;
using Zensalor.Core.Utility;
using Zensalor.Stubs;

namespace Zensalor.Tests;

public class UtilityTests
{
    [Fact]
    public void ChangeListenersReportDottedPathsUntilDisposed()
    {
        var camera = new StubCamera("cam", new ImageSensor("model", 12, 64, 64), 1);
        var paths = new List<string>();
        var listener = new PropertyChangeListener(camera);
        listener.PropertyChanged += (_, e) => paths.Add(e.PropertyName);

        camera.Name = "renamed";
        var point = new Point2D(1, 1);
        camera.Stream.Points.Add(point);
        point.X = 5;
        // Renaming the camera reports "Stream.Name" before "Name". A change on an item inside a
        // collection is reported with "[]" after the collection's name.
        Assert.Equal(["Stream.Name", "Name", "Stream.Points", "Stream.Points[].X"], paths);

        listener.Dispose();
        camera.Name = "again";
        point.X = 6;
        // After Dispose, further changes add no paths and no subscriptions remain.
        Assert.Equal(4, paths.Count);
        Assert.Equal(0, listener.GetSubCount());

        var pair = new ObservableKeyValuePair<string, Point2D> { Key = "unset" };
        using var pairListener = new PropertyChangeListener(pair);
        Assert.Equal(1, pairListener.GetSubCount());
        pair.Value = point;
        // Assigning a notifying object as Value adds one subscription, for that object.
        Assert.Equal(2, pairListener.GetSubCount());

        var points = new ObservableRangeCollection<Point2D>();
        using var rangeListener = new CollectionChangeListener(points, "Points");
        var added = new Point2D(0, 0);
        points.AddRange([added]);
        // The handler is attached after AddRange, yet the added item's change is still reported,
        // so range-added items are subscribed.
        rangeListener.PropertyChanged += (_, e) => paths.Add(e.PropertyName);
        added.Y = 2;
        Assert.Equal("Points[].Y", paths[^1]);
    }

    [Fact]
    public void RangeCollectionRaisesOneResetAndKeepsOrder()
    {
        var collection = new ObservableRangeCollection<int>([1, 4]);
        var actions = new List<NotifyCollectionChangedAction>();
        collection.CollectionChanged += (_, e) => actions.Add(e.Action);
        collection.AddRange([5, 6]);
        collection.InsertRange(1, [2, 3]);
        Assert.Equal([1, 2, 3, 4, 5, 6], collection);
        // Each range call raises a single Reset rather than one Add per item.
        Assert.Equal([NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset], actions);
    }

    [Fact]
    public void ResultsRangesAndTimestamps()
    {
        Assert.True(Result.Ok().Success);
        Assert.Equal((false, "bad"), (Result.Fail(new InvalidOperationException("bad")).Success, Result.Fail("bad").Error));
        Assert.Equal(3, Result<int>.Ok(3).Data);
        // Ok(null) is turned into a failure with the error "Returned null.".
        Assert.Equal((false, "Returned null."), (Result<string>.Ok(null).Success, Result<string>.Ok(null).Error));
        Assert.False(Result<string>.Fail("x").Success);
        // A range with equal bounds is valid; a range with its start above its end is not.
        Assert.True(new Range<double>(1, 1).IsValid());
        Assert.False(new Range<double>(2, 1).IsValid());

        var time = new DateTime(2025, 2, 3, 4, 5, 6, 789, DateTimeKind.Local);
        // The round trip keeps the 789 milliseconds.
        Assert.Equal(time, DateTimeUtility.GetLocalTime(DateTimeUtility.GetUnixTimestamp(time)));
        Assert.Equal(0, DateTimeUtility.GetUnixTimestamp(DateTime.UnixEpoch));
    }
}
