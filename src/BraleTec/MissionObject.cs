/*
 * Holds the state of one mission (comments, picture lists, codes, address, time, GPS target and
 * tolerance) in one lazily created shared object that listeners watch. Most string and list
 * properties raise their own typed event from the setter, passing the new value. StartCode,
 * EndCode, the GPS values, OutOfTolerance and MinutesUntilAlarm are plain stored fields with no
 * notification. ClearMission and ClearAdditionalInfo reset groups of values through the setters,
 * so subscribers see the cleared values. ReloadMission reassigns values to their setters to replay
 * those events.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BraleTec;
/// <summary>
/// Base type for change notification by property name; MissionObject does not derive from it and
/// uses its own per-property delegates instead.
/// </summary>
public class ModelObject : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string name)
	{
		// With no subscribers the null-conditional call does nothing.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}
}

public class MissionObject
{
    /// <summary>
    /// Created on the first read of Instance, after which every caller shares the same object.
    /// </summary>
    private static MissionObject instance = null;

    private MissionObject() { }

    public static MissionObject Instance
    {
        get
        {
            if (instance == null)
                instance = new MissionObject();
            return instance;
        }
    }

    private string pzecomment;
    public delegate void PZECommentChangedEventHandler(string value);
    public event PZECommentChangedEventHandler OnPZECommentChanged;
    /// <summary>
    /// The setter raises OnPZECommentChanged on every assignment, even when the value is unchanged;
    /// the other event-backed setters here follow the same pattern except NextMission.
    /// </summary>
    public string PZEComment
    {
        get { return pzecomment; }
        set { pzecomment = value; OnPZECommentChanged?.Invoke(value); }
    }

    private string bdecomment;
    public delegate void BDECommentChangedEventHandler(string value);
    public event BDECommentChangedEventHandler OnBDECommentChanged;
    public string BDEComment
    {
        get { return bdecomment; }
        set { bdecomment = value; OnBDECommentChanged?.Invoke(value); }
    }

    private List<string> pzepicturelist;
    public delegate void PZEPictureListChangedEventHandler(List<string> value);
    public event PZEPictureListChangedEventHandler OnPZEPictureListChanged;
    /// <summary>
    /// The event passes the list reference itself; adding to or removing from that list raises
    /// nothing, only assigning the property does.
    /// </summary>
    public List<string> PZEPictureList
    {
        get { return pzepicturelist; }
        set { pzepicturelist = value; OnPZEPictureListChanged?.Invoke(value); }
    }

    private List<string> bdepicturelist;
    public delegate void BDEPictureListChangedEventHandler(List<string> value);
    public event BDEPictureListChangedEventHandler OnBDEPictureListChanged;
    public List<string> BDEPictureList
    {
        get { return bdepicturelist; }
        set { bdepicturelist = value; OnBDEPictureListChanged?.Invoke(value); }
    }

    private string startcode;
    public string StartCode
    {
        get { return startcode; }
        set { startcode = value; }
    }

    private string endcode;
    public string EndCode
    {
        get { return endcode; }
        set { endcode = value; }
    }

    private string genadress;
    public delegate void GenAdressChangedEventHandler(string value);
    public event GenAdressChangedEventHandler OnGenAdressChanged;
    public string GenAdress
    {
        get { return genadress; }
        set { genadress = value; OnGenAdressChanged?.Invoke(value); }
    }

    private string gotime;
    public delegate void GoTimeChangedEventHandler(string value);
    public event  GoTimeChangedEventHandler OnGoTimeChanged;
    public string GoTime
    {
        get { return gotime; }
        set { gotime = value; OnGoTimeChanged?.Invoke(value); }
    }

    private float gpslatitude;
    public float GPSLatitude
    {
        get { return gpslatitude; }
        set { gpslatitude = value; }
    }

    private float gpslongitude;
    public float GPSLongitude
    {
        get { return gpslongitude; }
        set { gpslongitude = value; }
    }

    private int gpspositiontolerance;
    public int GPSPositionTolerance
    {
        get { return gpspositiontolerance; }
        set { gpspositiontolerance = value; }
    }

    private bool outoftolerance;
    public bool OutOfTolerance
    {
        get { return outoftolerance; }
        set { outoftolerance = value; }
    }

    private int minutesuntilalarm;
    public int MinutesUntilAlarm
    {
        get { return minutesuntilalarm; }
        set { minutesuntilalarm = value; }
    }

    /// <summary>
    /// Clears through the setters, so NextMission, GenAdress and GoTime listeners are told of the
    /// change; GoTime becomes null while the other strings become empty.
    /// </summary>
    public void ClearMission()
    {
        NextMission = String.Empty;
        StartCode = String.Empty;
        GenAdress = String.Empty;
        GoTime = null;
        GPSLatitude = 0;
        GPSLongitude = 0;
        GPSPositionTolerance = 0;
        OutOfTolerance = false;
    }

    /// <summary>
    /// BDE true clears the BDE picture list and comment, false the PZE ones; a null list is
    /// skipped, but the comment is always reset to empty and its event raised.
    /// </summary>
    public void ClearAdditionalInfo(bool BDE)
    {
        if (BDE)
        {
            if (BDEPictureList != null)
            {
                for (int i = 0; i < BDEPictureList.Count(); i++)
                {
                    BDEPictureList[i] = string.Empty;
                    BDEPictureList[i] = null;
                }
                // After the list is emptied, setting the property to null raises the list event
                // with null.
                BDEPictureList.Clear();
                BDEPictureList = null;
            }
            BDEComment = String.Empty;
        }
        else
        {
            if (PZEPictureList != null)
            {
                for (int i = 0; i < PZEPictureList.Count(); i++)
                {
                    PZEPictureList[i] = string.Empty;
                    PZEPictureList[i] = null;
                }
                PZEPictureList.Clear();
                PZEPictureList = null;
            }
            PZEComment = String.Empty;
        }
    }

    private string nextmission;
    public delegate void NextMissionChangedEventHandler(string value);
    public event NextMissionChangedEventHandler OnNextMissionChanged;
    public string NextMission
    {
        get { return nextmission; }
        set
        {
            // An unchanged value returns here, so no event is raised.
            if (value == nextmission)
                return;
            nextmission = value;
            // On iOS a null or empty value is replaced by a minimal HTML page. Listeners and the
            // getter then see that page, not an empty string. A later empty assignment still
            // differs from the stored page, so it passes the check above.
            if (OperatingSystem.IsIOS() && string.IsNullOrEmpty(nextmission))
				nextmission = @"<!DOCTYPE html>
<html lang=""en"">
<head>
  <meta charset=""UTF-8"">
  <title>Red Background</title>
  <style>
    body {
      margin: 0;
      background-color: #B62D26;
    }
  </style>
</head>
<body>
</body>
</html>";//<<Vorübergehender Fix für iOS

			OnNextMissionChanged?.Invoke(nextmission);
        }
    }

    private string currentMission;
    public delegate void CurrentMissionChangedEventHandler(string value);
    public event CurrentMissionChangedEventHandler OnCurrentMissionChanged;
    public string CurrentMission
    {
        get { return currentMission; }
        set
        {
            // Unlike NextMission, every assignment raises the event, even with the same value.
            currentMission = value;
            OnCurrentMissionChanged?.Invoke(value);
        }
    }

	/// <summary>
	/// Assigning each property to itself replays the change events to current subscribers.
	/// StartCode, the GPS values and OutOfTolerance have no events, so their lines change nothing.
	/// NextMission's equality check returns early, so it raises no event here.
	/// </summary>
	public void ReloadMission()
    {
        PZEComment = PZEComment;
        BDEComment = BDEComment;
        PZEPictureList = PZEPictureList;
        BDEPictureList = BDEPictureList;
        NextMission = NextMission;
        StartCode = StartCode;
        GenAdress = GenAdress;
        GoTime = GoTime;
        GPSLatitude = GPSLatitude;
        GPSLongitude = GPSLongitude;
        GPSPositionTolerance = GPSPositionTolerance;
        OutOfTolerance = OutOfTolerance;
    }
}
