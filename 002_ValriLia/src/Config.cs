/*
 * Holds user settings as a data contract whose instance properties read and write static fields,
 * so every Config instance shares one set of values. Deserializing any instance through
 * DataContractSerializer calls the setters and so overwrites that shared state. Most setters
 * notify bindings through BaseViewModel's RaisePropertyChanged, but EditWithDialog,
 * ShowLayersDownLine and DeleteIndexPaper change without notification. The DW setter also mirrors
 * the unit into ReferLine.dw. The time margin is read back limited to 10..60, both through the
 * instance property and through a static accessor.
 */
using System.Runtime.Serialization;
using GeneralInterFace;

namespace ValriLia
{
    [DataContract]
    public class Config : BaseViewModel
    {
        /// <summary>
        /// Public static backing store, so writing it directly skips the ResourcePath change
        /// notification.
        /// </summary>
        public static string resourcePath;
        [DataMemberAttribute]
        public string ResourcePath
        {
            set { resourcePath = value;
                RaisePropertyChanged("ResourcePath");
            }
            get
            {
                return resourcePath;
            }
        }

        [DataMemberAttribute]
        public bool EditWithDialog
        {
            set
            {
                // Equal values return early, and this setter raises no change notification, so
                // bound views pick up a new value only when they read the property again.
                if (value == editWithDialog)
                {
                    return;
                }
                editWithDialog = value;
            }
            get
            {
                return editWithDialog;
            }
        }

        [DataMemberAttribute]
        public bool ShowLayersDownLine
        {
            set
            {
                if (value == showLayersDownLine)
                {
                    return;
                }
                showLayersDownLine = value;
            }
            get
            {
                return showLayersDownLine;
            }
        }

        [DataMemberAttribute]
        public bool DeleteIndexPaper
        {
            set
            {
                if (value == deleteIndexPaper)
                {
                    return;
                }
                deleteIndexPaper = value;
            }
            get
            {
                return deleteIndexPaper;
            }
        }

        [DataMemberAttribute]
        public bool ShowRef
        {
            set
            {
                if (value == showRef)
                {
                    return;
                }
                showRef = value;
                RaisePropertyChanged("ShowRef");
            }
            get
            {
                return showRef;
            }
        }

        [DataMemberAttribute]
        public double MaskOpacity
        {
            set
            {
                maskOpacity = value;
                RaisePropertyChanged("MaskOpacity");
            }
            get
            {
                return maskOpacity;
            }
        }

        [DataMemberAttribute]
        public string GridDW
        {
            set
            {
                gridDW = value;
                RaisePropertyChanged("GridDW");
            }
            get
            {
                return gridDW;
            }
        }


        [DataMemberAttribute]
        public double GridWidth
        {
            set
            {
                gridWidth = value;
                RaisePropertyChanged("GridWidth");
            }
            get
            {
                return gridWidth;
            }
        }

        [DataMemberAttribute]
        public double GridChildNum
        {
            set
            {
                if (gridChildNum != value)
                {
                    gridChildNum = value;
                    RaisePropertyChanged("GridChildNum");
                }
            }
            get
            {
                return gridChildNum;
            }
        }

        [DataMemberAttribute]
        public bool ShowGrid
        {
            set
            {
                showGrid = value;
                RaisePropertyChanged("ShowGrid");
            }
            get
            {
                return showGrid;
            }
        }

        [DataMemberAttribute]
        public string DW
        {
            set
            {
                // Only a different unit is stored, and it is copied into the static ReferLine.dw
                // before bindings are notified.
                if (dw != value)
                {
                    dw = value;
                    ReferLine.dw = value;
                    RaisePropertyChanged("DW");
                }
            }
            get
            {
                return dw;
            }
        }

        /// <summary>
        /// Unlike the other members, this is an ordinary auto-property with storage per instance,
        /// so it is not shared between Config instances.
        /// </summary>
        [DataMemberAttribute]
        public string InviteCode { get; set; }


        /// <summary>
        /// These are the starting values until a setter or deserialization replaces them, and as
        /// statics they persist for the life of the application domain.
        /// </summary>
        public static bool editWithDialog = true;
        public static bool showLayersDownLine = false;
        public static bool deleteIndexPaper = true;
        public static bool showRef = true;
        public static double maskOpacity = 0.8;
        public static string gridDW = "mm";
        public static double gridWidth = 40.0;
        public static double gridChildNum = 4.0;
        public static bool showGrid = false;
        public static string dw = "cm";
        /// <summary>
        /// Raw stored margin, which may hold out-of-range values; both getters hide such values by
        /// reporting 30.
        /// </summary>
        static int timeMargin = 30;

        [DataMemberAttribute]
        public int TimeMargin
        {
            set
            {
                if (timeMargin != value)
                {
                    timeMargin = value; RaisePropertyChanged("TimeMargin");
                }
            }
            get
            {
                // Values outside 10..60 read as 30 without the stored field changing. For example,
                // after setting 5 the getter returns 30, yet setting 30 afterwards still raises a
                // notification because the field holds 5.
                if (timeMargin >= 10 && timeMargin <= 60)
                {
                    return timeMargin;
                }
                else
                {
                    return 30;
                }
            }
        }
        /// <summary>
        /// Static counterpart of TimeMargin over the same field, for callers without an instance.
        /// Writing through it raises no notification, so a bound TimeMargin is not refreshed.
        /// </summary>
        public static int StaticTimeMargin
        {
            set
            {
                if (timeMargin != value)
                {
                    timeMargin = value;                 
                }
            }
            get
            {
                if (timeMargin >= 10 && timeMargin <= 60)
                {
                    return timeMargin;
                }
                else
                {
                    return 30;
                }
            }
        }

    }
}
