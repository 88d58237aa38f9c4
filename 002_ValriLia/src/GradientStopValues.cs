/*
 * Holds the editable settings of one gradient: a stop list, a brush type, and linear or radial
 * geometry. Every change is recorded for undo and announced through property notifications. The
 * observable MyStop list is mirrored, index for index, into a WPF GradientStopCollection.
 * Collection and per-stop change handlers keep that mirror in step. GradientBrush hands out a
 * cached linear or radial brush built on the mirror, while ReplaceGradientBrush and
 * OffsetGradientBrush build separate brushes from the stop list. ResetStops loads stops from
 * elsewhere after sorting them by offset and splitting stops that share an offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

namespace ValriLia {
    /// <summary>
    /// Only the members marked DataMember are part of the data contract; the mirror collection and
    /// the cached brushes are rebuilt from them by GradientBrush when they are missing.
    /// </summary>
    [DataContract]
    public class GradientStopValues : UndoableViewModelBase<MyStop> {

        #region 定义变量
        private GradientBrushType gradientType;
        /// <summary>
        /// Mirrors each stop across the gradient axis, e.g. offset 0.8 becomes 0.2. Each Offset
        /// assignment goes through MyStop's setter, so it is recorded for undo and copied into the
        /// mirror by mystop_PropertyChanged.
        /// </summary>
        public void ChangeDirect()
        {
            foreach (var item in GradientStops)
            {
                item.Offset = 1 - item.Offset;
            }
            RaisePropertyChanged("GradientBrush");
        }


        /// <summary>
        /// Switching type changes which cached brush GradientBrush returns, so GradientBrush is
        /// raised as well.
        /// </summary>
        [DataMember()]
        public GradientBrushType GradientType {
            get { return gradientType; }
            set {
                AddUndo(this, "GradientType", gradientType, value);
                gradientType = value;
                RaisePropertyChanged("GradientType");
                RaisePropertyChanged("GradientBrush");
            }
        }


        /// <summary>
        /// The mirror must exist and the handler must be attached before the stops are added,
        /// because the handler appends each added stop to the mirror. The defaults are a
        /// transparent stop at 1 and a black stop at 0.8, and the type is set to radial.
        /// </summary>
        public void Init() {
            gradientStopCollection = new GradientStopCollection();
            GradientStops = new ObservableCollection<MyStop>();
            GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
            GradientStops.Add(new MyStop() { Color = System.Windows.Media.Color.FromArgb(0, 0, 0, 0), Offset = 1 });
            GradientStops.Add(new MyStop() { Color = System.Windows.Media.Colors.Black, Offset = 0.8 });
            GradientType = GradientBrushType.RadialGradientBrush;
            RaisePropertyChanged("GradientStops");
        }


        //---线生渐变
        private Point startPoint = new Point(0.5, 0);
        private Point endPoint = new Point(0.5, 1);
        //---射线 渐变
        private Point center=new Point(0.5,0.5);
        //---射线 渐变
        private double radiusY=0.5;
        //---射线 渐变
        private double radiusX=0.5;
        /// <summary>
        /// Mirror of gradientStops, kept at the same indexes so mystop_PropertyChanged can find a
        /// stop's copy by position; the cached brushes use this instance directly.
        /// </summary>
        private GradientStopCollection gradientStopCollection;
        private ObservableCollection<MyStop> gradientStops;
        /// <summary>
        /// Brushes reused by GradientBrush across reads; null until first built and again after
        /// Dispose.
        /// </summary>
        private LinearGradientBrush linearBrushForObject;
        private RadialGradientBrush RadialBrushForObject;
        #endregion
        /// <summary>
        /// Leaves both stop collections null; MakeBrush or the GradientBrush getter fills them
        /// later.
        /// </summary>
        public GradientStopValues() {
        }
        /// <summary>
        /// Copies the stops of an existing brush through the same add path as Init, so they are
        /// mirrored and recorded for undo. A RadialGradientBrush also supplies its centre and radii
        /// and sets the type; any other brush supplies start and end points.
        /// </summary>
        public GradientStopValues(GradientBrush brush) {
            gradientStopCollection = new GradientStopCollection();
            GradientStops = new ObservableCollection<MyStop>();
            GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
            GradientStopCollection gs = brush.GradientStops;
            foreach (var item in gs) {
                GradientStops.Add(new MyStop(item));
            }
            if (brush.GetType() == typeof(RadialGradientBrush)) {
                var rb = brush as RadialGradientBrush;
                Center = rb.Center;
                RadiusX = rb.RadiusX;
                RadiusY = rb.RadiusY;
                GradientType = GradientBrushType.RadialGradientBrush;
            } else {
                var lb = brush as LinearGradientBrush;
                StartPoint = lb.StartPoint;
                EndPoint = lb.EndPoint;
            }
            RaisePropertyChanged("GradientStops");
        }

        /// <summary>
        /// The geometry setters share one pattern: record the old and new values for undo, store
        /// the value, then raise GradientBrush so bindings read the getter again and it reapplies
        /// the geometry.
        /// </summary>
        [DataMember()]
        public Point StartPoint {
            get {
                return startPoint;
            }
            set {
                AddUndo(this, "StartPoint", startPoint, value);
                startPoint = value;
                RaisePropertyChanged("GradientBrush");
                RaisePropertyChanged("StartPoint");
            }
        }

        [DataMember()]
        public Point EndPoint {
            get {
                return endPoint;
            }
            set {
                AddUndo(this, "EndPoint", endPoint, value);
                endPoint = value;
                RaisePropertyChanged("GradientBrush");
                RaisePropertyChanged("EndPoint");
            }
        }

        [DataMember()]
        public Point Center {
            get {
                return center;
            }
            set {
                AddUndo(this, "Center", center, value);
                center = value;
                RaisePropertyChanged("GradientBrush");
                RaisePropertyChanged("Center");
            }
        }

        [DataMember()]
        public double RadiusY {
            get {
                return radiusY;
            }
            set {
                AddUndo(this, "RadiusY", radiusY, value);
                radiusY = value;
                RaisePropertyChanged("GradientBrush");
                RaisePropertyChanged("RadiusY");
            }
        }

        [DataMember()]
        public double RadiusX {
            get {
                return radiusX;
            }
            set {
                AddUndo(this, "RadiusX", radiusX, value);
                radiusX = value;
                RaisePropertyChanged("GradientBrush");
                RaisePropertyChanged("RadiusX");
            }
        }

        /// <summary>
        /// Assigning here records no undo and attaches no handlers; callers that replace the list
        /// attach GradientStops_CollectionChanged themselves.
        /// </summary>
        [DataMember()]
        public ObservableCollection<MyStop> GradientStops {
            get { return gradientStops; }
            set {
                gradientStops = value;
                RaisePropertyChanged("GradientStops");
            }
        }

        /// <summary>
        /// Returns the cached brush for the current type, updated in place with the current
        /// geometry and the shared mirror. While a brush is missing, the try block throws and the
        /// catch block builds a new one, so the first read of each type goes through the catch.
        /// </summary>
        public Brush GradientBrush {
            get {
                Brush retunbrush;
                if (gradientType == GradientBrushType.LinearGradientBrush) {
                    try {
                        linearBrushForObject.StartPoint = startPoint;
                        linearBrushForObject.EndPoint = endPoint;
                        // Takes the shared mirror off the other cached brush, so that it is
                        // attached only to the brush being returned.
                        if (RadialBrushForObject != null) {
                            RadialBrushForObject.GradientStops = null;
                        }
                        linearBrushForObject.GradientStops = gradientStopCollection;
                        retunbrush = linearBrushForObject;
                    } catch {
                        if (gradientStopCollection == null) {
                            gradientStopCollection = new GradientStopCollection();
                            if (GradientStops == null) {
                                GradientStops = new ObservableCollection<MyStop>();
                                GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
                                // The default stops are added while undo is switched off, so the
                                // AddUndo calls made by the collection handler happen with undo
                                // disabled.
                                UndoManager.IsUndoEnable = false;
                                GradientStops.Add(new MyStop(System.Windows.Media.Colors.White, 0));
                                GradientStops.Add(new MyStop(System.Windows.Media.Colors.Black, 1));
                                UndoManager.IsUndoEnable = true;

                            } else {
                                // updateStops runs before the collection handler is attached, so
                                // filling the mirror does not also trigger an add through the
                                // handler.
                                updateStops();
                                GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
                            }
                        }
                        linearBrushForObject = new LinearGradientBrush();
                        linearBrushForObject.StartPoint = startPoint;
                        if (RadialBrushForObject != null) {
                            RadialBrushForObject.GradientStops = null;
                        }
                        linearBrushForObject.GradientStops = gradientStopCollection;
                        linearBrushForObject.EndPoint = endPoint;
                        retunbrush = linearBrushForObject;
                    }
                } else {
                    try {
                        // The cached radial brush is reused, so its geometry is reapplied on each read.
                        RadialBrushForObject.Center = center;
                        RadialBrushForObject.GradientOrigin = center;
                        RadialBrushForObject.RadiusX = radiusX;
                        RadialBrushForObject.RadiusY = radiusY;
                        if (linearBrushForObject != null) {
                            linearBrushForObject.GradientStops = null;
                        }
                        RadialBrushForObject.GradientStops = gradientStopCollection;
                        retunbrush = RadialBrushForObject;
                    } catch {
                        if (gradientStopCollection == null) {
                            gradientStopCollection = new GradientStopCollection();
                            if (GradientStops == null) {
                                GradientStops = new ObservableCollection<MyStop>();
                                GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
                                UndoManager.IsUndoEnable = false;
                                GradientStops.Add(new MyStop(System.Windows.Media.Colors.White, 0));
                                GradientStops.Add(new MyStop(System.Windows.Media.Colors.Black, 1));
                                UndoManager.IsUndoEnable = true;
                            } else {
                                updateStops();
                                GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
                            }
                        }
                        RadialBrushForObject = new RadialGradientBrush();
                        if (linearBrushForObject != null) {
                            linearBrushForObject.GradientStops = null;
                        }
                        RadialBrushForObject.GradientStops = gradientStopCollection;
                        RadialBrushForObject.Center = center;
                        RadialBrushForObject.GradientOrigin = center;
                        RadialBrushForObject.RadiusX = radiusX;
                        RadialBrushForObject.RadiusY = radiusY;
                        RadialBrushForObject.SpreadMethod = GradientSpreadMethod.Pad;
                        retunbrush = RadialBrushForObject;
                    }
                }
                return retunbrush;
            }
        }
        //将颜色替换为指定颜色
        public Brush ReplaceGradientBrush(Color replacedcolore) {
            // Builds a new brush that leaves the cached ones alone. Each stop keeps its own alpha
            // and offset but takes the RGB of the given colour, e.g. a half-transparent red stop
            // with blue given becomes half-transparent blue.
            GradientStopCollection gt = new GradientStopCollection();
            foreach (var item in GradientStops) {
                gt.Add(item.ConverToGradientStop(replacedcolore));
            }
            if (gradientType == GradientBrushType.LinearGradientBrush) {
                LinearGradientBrush linearBrush = new LinearGradientBrush();
                linearBrush.StartPoint = startPoint;
                linearBrush.EndPoint = endPoint;
                linearBrush.GradientStops = gt;
                return linearBrush;
            } else {
                RadialGradientBrush radialBrush = new RadialGradientBrush();
                radialBrush.GradientStops = gt;
                radialBrush.Center = center;
                radialBrush.GradientOrigin = center;
                radialBrush.RadiusX = radiusX;
                radialBrush.RadiusY = radiusY;
                radialBrush.SpreadMethod = GradientSpreadMethod.Pad;
                return radialBrush;
            }
        }

        public Brush OffsetGradientBrush(Point newstartpoint, Point newendpoint, Point newcenterpoint, Point radius)
        {
            // Builds a new brush from the current stops and type but with the caller's geometry.
            // For radial brushes the radius point supplies RadiusX from X and RadiusY from Y, and
            // the stored geometry is not changed.
            GradientStopCollection gt = new GradientStopCollection();
            foreach (var item in GradientStops)
            {
                gt.Add(item.ConverToGradientStop());
            }
            if (gradientType == GradientBrushType.LinearGradientBrush)
            {
                LinearGradientBrush linearBrush = new LinearGradientBrush();
                linearBrush.StartPoint = newstartpoint;
                linearBrush.EndPoint = newendpoint;
                linearBrush.GradientStops = gt;
                return linearBrush;
            }
            else
            {
                RadialGradientBrush radialBrush = new RadialGradientBrush();
                radialBrush.GradientStops = gt;
                radialBrush.Center = newcenterpoint;
                radialBrush.GradientOrigin = newcenterpoint;
                radialBrush.RadiusX = radius.X;
                radialBrush.RadiusY = radius.Y;
                radialBrush.SpreadMethod = GradientSpreadMethod.Pad;
                return radialBrush;
            }
        }

        /// <summary>
        /// Subscribes each stop to the change handler and appends a converted copy to the mirror in
        /// list order. The caller must make sure the mirror is empty first to keep indexes aligned.
        /// </summary>
        private void updateStops() {
            foreach (var item in GradientStops) {
                item.PropertyChanged += new PropertyChangedEventHandler(mystop_PropertyChanged);
                gradientStopCollection.Add(item.ConverToGradientStop());
            }
        }

        /// <summary>
        /// Finds the changed stop's position in the list and updates the mirror entry at that same
        /// position. Stops no longer in the list are ignored. Any property name other than Offset
        /// copies the colour.
        /// </summary>
        private void mystop_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            MyStop stop = (MyStop)sender;
            int i = gradientStops.IndexOf(stop);
            if (i < 0) {
                return;
            }
            GradientStop gt = gradientStopCollection[i];
            if (e.PropertyName == "Offset") {
                gt.Offset = stop.Offset;
            } else {
                gt.Color = stop.Color;
            }
            RaisePropertyChanged("GradientStops");
            RaisePropertyChanged("GradientBrush");
        }


        /// <summary>
        /// Swaps in a new stop list without recording undo. The list is assigned to the field, so
        /// the setter's notification is skipped. The old list's collection handler is removed
        /// before the swap, and the mirror is cleared and rebuilt from the new list.
        /// </summary>
        public void ResetStops(ObservableCollection<MyStop> MyStops)
        {
            if (gradientStops != null)
            {
                gradientStops.CollectionChanged -= GradientStops_CollectionChanged;
            }
            // A null source becomes an empty list; an empty source is kept as the same instance.
            gradientStops = NormalizeStopsForRender(MyStops) ?? new ObservableCollection<MyStop>();
            if (gradientStopCollection == null)
            {
                gradientStopCollection = new GradientStopCollection();
            }
            gradientStopCollection.Clear();
            updateStops();
            GradientStops.CollectionChanged += new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
            RaisePropertyChanged("GradientStops");
            RaisePropertyChanged("GradientBrush");
            

        }

        /// <summary>
        /// Returns new MyStop objects sorted by offset, with each group of equal offsets reduced to
        /// one or two stops; null or empty input is returned unchanged.
        /// </summary>
        private static ObservableCollection<MyStop> NormalizeStopsForRender(ObservableCollection<MyStop> source)
        {
            if (source == null || source.Count == 0)
            {
                return source;
            }

            List<MyStop> ordered = new List<MyStop>(source);
            // A stable insertion sort: stops with equal offsets keep their input order, so the
            // first and last of each group are well defined.
            for (int i = 1; i < ordered.Count; i++)
            {
                MyStop current = ordered[i];
                int j = i - 1;
                while (j >= 0 && ordered[j].Offset > current.Offset)
                {
                    ordered[j + 1] = ordered[j];
                    j--;
                }
                ordered[j + 1] = current;
            }

            ObservableCollection<MyStop> collapsed = new ObservableCollection<MyStop>();
            // Each pass takes the run of stops from start to end that share one offset, then moves
            // start past it.
            for (int start = 0; start < ordered.Count; )
            {
                int end = start;
                while (end + 1 < ordered.Count && ordered[end + 1].Offset == ordered[start].Offset)
                {
                    end++;
                }

                MyStop first = ordered[start];
                MyStop last = ordered[end];
                // Lone stops, or groups whose first and last colours match, give one stop.
                // Otherwise the first and last colours sit 0.0001 apart and middle stops are
                // dropped, e.g. red and blue at 0.5 give red at 0.5 and blue at 0.5001. At 1 the
                // pair shifts down instead: red at 0.9999 and blue at 1.
                if (start == end || first.Color.Equals(last.Color))
                {
                    collapsed.Add(new MyStop(first.Color, first.Offset));
                }
                else if (first.Offset <= 0.9999)
                {
                    collapsed.Add(new MyStop(first.Color, first.Offset));
                    collapsed.Add(new MyStop(last.Color, first.Offset + 0.0001));
                }
                else
                {
                    collapsed.Add(new MyStop(first.Color, System.Math.Max(0.0, first.Offset - 0.0001)));
                    collapsed.Add(new MyStop(last.Color, first.Offset));
                }

                start = end + 1;
            }

            return collapsed;
        }

        /// <summary>
        /// Copies type and geometry fields directly, bypassing the setters so no undo is recorded,
        /// then loads the other object's stops through the normalising ResetStops.
        /// </summary>
        public void ResetStops(GradientStopValues GradientValues)
        {
            center = GradientValues.center;
            startPoint = GradientValues.startPoint;
            endPoint = GradientValues.endPoint;
            gradientType = GradientValues.gradientType;
            radiusX = GradientValues.radiusX;
            radiusY = GradientValues.radiusY;
            ResetStops(GradientValues.gradientStops);
            RaisePropertyChanged("GradientType");
            RaisePropertyChanged("Center");
            RaisePropertyChanged("StartPoint");
            RaisePropertyChanged("EndPoint");
        }

        /// <summary>
        /// Keeps the mirror in step with list edits and records them for undo; Add is recorded with
        /// true and Remove with false. Other actions only raise GradientStops.
        /// </summary>
        private void GradientStops_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.Action == NotifyCollectionChangedAction.Add) {
                foreach (MyStop item in e.NewItems) {
                    item.PropertyChanged += new PropertyChangedEventHandler(mystop_PropertyChanged);
                    // The copy is appended to the end of the mirror.
                    gradientStopCollection.Add(item.ConverToGradientStop());
                    AddUndo(GradientStops, item, true);
                }
            } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                // Only the first removed item is handled; its mirror copy is removed at the index
                // the list reports.
                MyStop myStop = e.OldItems[0] as MyStop;
                if (myStop == null) { return; }
                AddUndo(GradientStops, e.OldItems[0] as MyStop, false);
                myStop.PropertyChanged -= mystop_PropertyChanged;
                gradientStopCollection.RemoveAt(e.OldStartingIndex);
            } else if (e.Action == NotifyCollectionChangedAction.Reset) {
                if (e.OldItems != null) {
                    foreach (MyStop item in e.OldItems) {
                        if (item != null) {
                            item.PropertyChanged -= mystop_PropertyChanged;
                        }
                    }
                }
                // The mirror is cleared and rebuilt only from the items the event supplies.
                gradientStopCollection.Clear();
                if (e.NewItems != null) {
                    foreach (MyStop item in e.NewItems) {
                        if (item != null) {
                            item.PropertyChanged += new PropertyChangedEventHandler(mystop_PropertyChanged);
                            gradientStopCollection.Add(item.ConverToGradientStop());
                        }
                    }
                }
            }
            RaisePropertyChanged("GradientStops");
        }


        /// <summary>
        /// A gradient that has no stops yet (a new brush) gets the default ones (Init).
        /// </summary>
        internal void MakeBrush() {
            if (GradientStops == null)
                Init();
        }

        #region 实现IDisposable接口
        /// <summary>
        /// Set by the first Dispose call; later calls do nothing.
        /// </summary>
        bool _isImageBrushValueDisposed = false;

        /// <summary>
        /// Detaches this object's handlers from the stops and the list, and drops the cached
        /// brushes so they can be collected.
        /// </summary>
        protected void Dispose(bool disposing) {
            if (!_isImageBrushValueDisposed) {
                if (disposing) {
                    // 释放托管资源
                    if (this.GradientStops != null) {
                        foreach (var item in GradientStops) {
                            item.PropertyChanged -= new PropertyChangedEventHandler(mystop_PropertyChanged);
                        }
                    }
                    if (this.gradientStops != null) {
                        this.gradientStops.CollectionChanged -= new NotifyCollectionChangedEventHandler(GradientStops_CollectionChanged);
                    }
                    this.linearBrushForObject = null;
                    this.RadialBrushForObject = null;
                }

            }
            _isImageBrushValueDisposed = true;
        }

        public void Dispose() {
            Dispose(true);
        }

        #endregion
    }
}
