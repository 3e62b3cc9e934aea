/*
 * Holds one key frame as an immutable time, value and property name, with value equality that
 * compares the value within a tolerance.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using Braveren.AppFramework.WPF;
  using Braveren.PinnacleServices;

  /// <summary>
  /// The class ViewKeyFrame
  /// </summary>
  public class ViewKeyFrame : System.IEquatable<ViewKeyFrame>
  {
    private readonly double _value;
    private readonly MTime _time;
    private readonly string _property;

    public ViewKeyFrame(MTime time, double value, string property)
    {
      _time = time;
      _value = value;
      _property = property;
    }

    public double Value
    {
      get { return _value; }
    }

    public MTime Time
    {
      get { return _time; }
    }

    public string Property
    {
      get { return _property; }
    }

    public bool Equals(ViewKeyFrame other)
    {
      // Time must be equal, the value only close within DoubleUtil's tolerance, and the property
      // name equal by string comparison.
      return _time.Equals(other._time) && DoubleUtil.AreClose(_value, other._value) && _property == other._property;
    }
  }
}
