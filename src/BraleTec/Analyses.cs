/*
 * Holds one analysis entry for data binding. It keeps a client number, name and place, plus a
 * date, start, end and duration, all as display strings. It also keeps image sources for a main
 * picture, a fault marker, a comment marker and five coloured pins. Each property setter stores a
 * new value and calls RaisePropertyChanged with the property's name, but only when the value
 * differs from the one stored. The parameterless constructor fills every text with an empty string
 * and every image from a fixed file name, while the other constructor takes every value from its
 * caller.
 */
using Microsoft.Maui.Controls;


namespace BraleTec
{
    public class Analyses : ModelObject
    {
        private ImageSource img;
        /// <summary>
        /// Holds the client number; the full constructor's clientnr parameter fills it and the
        /// Client property exposes it.
        /// </summary>
        private string client;
        private string clientname;
        private string clientplace;
        /// <summary>
        /// Date, start, end and duration are kept as display text; nothing here parses them or
        /// keeps Duration in step with Start and End.
        /// </summary>
        private string date;
        private string start;
        private string end;
        private string duration;
        /// <summary>
        /// Marker images are only stored here; nothing in this class decides whether a fault or
        /// comment marker applies.
        /// </summary>
        private ImageSource faulted;
        private ImageSource commented;
        /// <summary>
        /// One image per pin colour, each with its own bindable property; no code in this class
        /// chooses among them.
        /// </summary>
        private ImageSource pinGreen;
        private ImageSource pinYellow;
        private ImageSource pinBlue;
        private ImageSource pinGrey;
        private ImageSource pinRed;

        /// <summary>
        /// Strings start as string.Empty rather than null, so a later set to an empty string equals
        /// the stored value and raises no notification.
        /// </summary>
        public Analyses()
        {
            img = ImageSource.FromFile( "nothing.png");
            client = string.Empty;
            clientname = string.Empty;
            clientplace = string.Empty;
            date = string.Empty;
            start = string.Empty;
            end = string.Empty;
            duration = string.Empty;
            faulted = ImageSource.FromFile("warning.png");
            commented = ImageSource.FromFile("pin.png");
            pinGreen = ImageSource.FromFile("pin_green.png");
            pinYellow = ImageSource.FromFile("pin_yellow.png");
            pinBlue = ImageSource.FromFile("pin_blue.png");
            pinGrey = ImageSource.FromFile("pin_grey.png");
            pinRed = ImageSource.FromFile("pin_red.png");
        }

        /// <summary>
        /// Copies each argument into its field with no checks, so null texts or images are kept as
        /// given, and no change notifications are raised.
        /// </summary>
        public Analyses(ImageSource img, string clientnr, string clientname,string clientplace, string date, string start, String end, string duration, ImageSource faulted, ImageSource commented, ImageSource pinGreen, ImageSource pinYellow, ImageSource pinBlue, ImageSource pinGrey, ImageSource pinRed)
        {
            this.img = img;
            this.client = clientnr;
            this.clientname = clientname;
            this.clientplace = clientplace;
            this.date = date;
            this.start = start;
            this.end = end;
            this.duration = duration;
            this.faulted = faulted;
            this.commented = commented;
            this.pinGreen = pinGreen;
            this.pinYellow = pinYellow;
            this.pinBlue = pinBlue;
            this.pinGrey = pinGrey;
            this.pinRed = pinRed;
        }

        public ImageSource Img
        {
            get { return this.img; }
            set
            {
                // Checking inequality first makes assigning the value already held a no-op; the
                // field is updated before the notification, so listeners read the new value.
                if (this.img != value)
                {
                    this.img = value;
                    this.RaisePropertyChanged("Img");
                }
            }
        }

        public string Client
        {
            get { return this.client; }
            set
            {
                // String != compares content: setting "42" over "42" raises nothing, while null
                // over string.Empty counts as a change.
                if (this.client != value)
                {
                    this.client = value;
                    // The literal must match the property name; a rename that left it unchanged
                    // would notify under the old name.
                    this.RaisePropertyChanged("Client");
                }
            }
        }

        public string ClientName
        {
            get { return this.clientname; }
            set
            {
                if (this.clientname != value)
                {
                    this.clientname = value;
                    this.RaisePropertyChanged("ClientName");
                }
            }
        }

        public string ClientPlace
        {
            get { return this.clientplace; }
            set
            {
                if (this.clientplace != value)
                {
                    this.clientplace = value;
                    this.RaisePropertyChanged("ClientPlace");
                }
            }
        }

        public string Date
        {
            get { return this.date; }
            set
            {
                if (this.date != value)
                {
                    this.date = value;
                    this.RaisePropertyChanged("Date");
                }
            }
        }


        public string Start
        {
            get { return this.start; }
            set
            {
                if (this.start != value)
                {
                    this.start = value;
                    this.RaisePropertyChanged("Start");
                }
            }
        }

        public string End
        {
            get { return this.end; }
            set
            {
                if (this.end != value)
                {
                    this.end = value;
                    this.RaisePropertyChanged("End");
                }
            }
        }

        public string Duration
        {
            get { return this.duration; }
            set
            {
                if (this.duration != value)
                {
                    this.duration = value;
                    this.RaisePropertyChanged("Duration");
                }
            }
        }

        public ImageSource Faulted
        {
            get {return this.faulted; }
            set
            {
                if (this.faulted != value)
                {
                    this.faulted = value;
                    this.RaisePropertyChanged("Faulted");
                }
            }
        }

        public ImageSource Commented
        {
            get {return this.commented; }
            set
            {
                if (this.commented != value)
                {
                    this.commented = value;
                    this.RaisePropertyChanged("Commented");
                }
            }
        }

        public ImageSource PinGreen
        {
            get { return this.pinGreen; }
            set
            {
                // Each pin setter follows the same pattern: skip equal values, store, then notify
                // with its own property name.
                if (this.pinGreen != value)
                {
                    this.pinGreen = value;
                    this.RaisePropertyChanged("PinGreen");
                }
            }
        }

        public ImageSource PinYellow
        {
            get {return this.pinYellow; }
            set
            {
                if (this.pinYellow != value)
                {
                    this.pinYellow = value;
                    this.RaisePropertyChanged("PinYellow");
                }
            }
        }
        public ImageSource PinBlue
        {
            get { return this.pinBlue; }
            set
            {
                if (this.pinBlue != value)
                {
                    this.pinBlue = value;
                    this.RaisePropertyChanged("PinBlue");
                }
            }
        }

        public ImageSource PinGrey
        {
            get {return this.pinGrey; }
            set
            {
                if (this.pinGrey != value)
                {
                    this.pinGrey = value;
                    this.RaisePropertyChanged("PinGrey");
                }
            }
        }

        public ImageSource PinRed
        {
            get {return this.pinRed; }
            set
            {
                if (this.pinRed != value)
                {
                    this.pinRed = value;
                    this.RaisePropertyChanged("PinRed");
                }
            }
        }

    }
}
