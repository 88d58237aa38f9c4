/*
 * Lets the user bind columns of tabular data to elements of a Paper so that the Paper can later be
 * filled once per data row. The constructor wraps the Paper's containers, images and texts in
 * ReplaceItem objects. Loading the sample CSV text or an Excel file fills the header and row
 * lists, builds one FieldMapping per column with a guessed Text or Image type, and moves the view
 * from step 1 to step 2. Picking an element for a mapping flags that wrapper so no other mapping
 * is offered it, and clearing a mapping unflags it. Generate turns the mapped columns into
 * ReplaceMappings, one list of element-to-value pairs per row, and sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;

namespace ValriLia
{
    /// <summary>
    /// 可替换的页面元素
    /// </summary>
    public class ReplaceItem
    {
        /// <summary>
        /// Wraps one page element (a ContainerBase, a BaseImage or a plain text string) with a flag
        /// that is true while a FieldMapping has it as its target; GetAvailableContainerItems hides
        /// flagged items.
        /// </summary>
        private bool _IsChecked;
        private object _CheckObject;
        public ReplaceItem(object item)
        {
            _CheckObject = item;

        }
        public bool IsChecked
        {
            get {
                return _IsChecked;
            }
            set {
                _IsChecked = value;
            }
        }
        public object CheckObject
        {
            get { return _CheckObject;}
            set
            {
                _CheckObject = value;
            }
        }
    }

    /// <summary>
    /// 字段映射模型
    /// </summary>
    public class FieldMapping : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Every property except FieldIndex raises PropertyChanged, so a bound grid row refreshes
        /// when its name, type or target changes; FieldIndex is set once at creation and is the
        /// column position used to read each data row.
        /// </summary>
        private string _fieldName;
        private ContainerType _containerType;
        private ReplaceItem _targetReplaceItem;

        public string FieldName
        {
            get { return _fieldName; }
            set
            {
                _fieldName = value;
                NotifyPropertyChanged("FieldName");
            }
        }

        public int FieldIndex { get; set; }

        public ContainerType ContainerType
        {
            get { return _containerType; }
            set
            {
                _containerType = value;
                NotifyPropertyChanged("ContainerType");
            }
        }

        public ReplaceItem TargetReplaceItem
        {
            get { return _targetReplaceItem; }
            set
            {
                _targetReplaceItem = value;
                NotifyPropertyChanged("TargetReplaceItem");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public partial class ReplaceDialog : FloatableWindow
    {
        /// <summary>
        /// Built once in the constructor in the order containers, then images, then texts; its
        /// IsChecked flags are the only record of which elements are already taken.
        /// </summary>
        private List<ReplaceItem> _layerObjects;
        private Paper _currentPaper;
        private string _xlsPath;
        /// <summary>
        /// 1 shows Step1Panel; any other value shows Step2Panel and the Generate button (see
        /// UpdateStepUI).
        /// </summary>
        private int _currentStep = 1;
        
        // 导入数据
        private List<string> _fieldNames = new List<string>();
        /// <summary>
        /// One list per data row, with cells in header order; a row may hold fewer cells than there
        /// are headers, so readers check the index first.
        /// </summary>
        private List<List<string>> _dataRows = new List<List<string>>();
        
        // 配置映射
        private ObservableCollection<FieldMapping> _mappings = new ObservableCollection<FieldMapping>();
        /// <summary>
        /// Set by SelectElementButton_Click; the selection callback reads this field at the moment
        /// an item is picked, so the pick applies to whichever row was clicked most recently.
        /// </summary>
        private FieldMapping _currentEditingMapping;
        
        /// <summary>
        /// Null until GenerateButton_Click runs; the outer list has one entry per data row, each
        /// pairing a chosen element's CheckObject with that row's cell text.
        /// </summary>
        public List<List<KeyValuePair<object, string>>> ReplaceMappings { get; private set; }
        public ICommand SelectElementCommand { get; private set; }
        public ICommand RemoveMappingCommand { get; private set; }

        public Paper ReplacingPaper 
        { 
            get { return _currentPaper;  }
            set
            {
                _currentPaper = value;
            }
        }

        /// <summary>
        /// Holds the folder of the last imported Excel file, not the file path; ImportButton_Click
        /// sets it.
        /// </summary>
        public string XLSPath
        {
            get { return _xlsPath; }
            set
            {
                _xlsPath = value;
            }
        }

        public ReplaceDialog(Paper paper)
        {
            //总控件
            InitializeComponent();
            // The Paper is stored before LoadPageElements because that method reads it;
            // UpdateStepUI then shows step 1, since _currentStep starts at 1.
            _currentPaper = paper;
            LoadPageElements();
            UpdateStepUI();
        }

        private void LoadPageElements()
        {
            _layerObjects = new List<ReplaceItem>();
            List<ContainerBase> _containers = new List<ContainerBase>();
            // The code relies on each Get...ForReplace call adding to the list it is given, not on
            // a return value.
            _currentPaper.GetContainerBaseForReplace(_containers);

            List<string> _texts = new List<string>();
            _currentPaper.GetContainerTextsForReplace(_texts);

            List<BaseImage> _images = new List<BaseImage>();
            _currentPaper.GetImagesForReplace(_images);
            
            //绑定数据源
            foreach (ContainerBase cb in _containers)
            {
                _layerObjects.Add(new ReplaceItem(cb));
            }
            foreach (BaseImage bi in _images)
            {
                _layerObjects.Add(new ReplaceItem(bi));
            }
            foreach (string st in _texts)
            {
                _layerObjects.Add(new ReplaceItem(st));
            }
        }

        private void UpdateStepUI()
        {
            if (_currentStep == 1)
            {
                Step1Panel.Visibility = Visibility.Visible;
                Step2Panel.Visibility = Visibility.Collapsed;
                GenerateButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                Step1Panel.Visibility = Visibility.Collapsed;
                Step2Panel.Visibility = Visibility.Visible;
                GenerateButton.Visibility = Visibility.Visible;
            }
        }

        private void UpdateMappingGrid()
        {
            // Assigning the same ObservableCollection is enough, because _mappings is cleared and
            // refilled in place and the grid follows those changes through the collection's
            // notifications.
            MappingGrid.ItemsSource = _mappings;
        }

        private ContainerType DetectFieldType(int fieldIndex, List<List<string>> dataRows)
        {
            // Only the first data row decides the type; no rows, an index beyond the first row's
            // cells, or an empty first cell all give Text.
            if (dataRows.Count == 0)
            {
                return ContainerType.Text;
            }

            if (fieldIndex < 0 || fieldIndex >= dataRows[0].Count)
            {
                return ContainerType.Text;
            }

            string firstValue = dataRows[0][fieldIndex];
            if (string.IsNullOrEmpty(firstValue))
            {
                return ContainerType.Text;
            }

            // Example: a cell ending in "/2.PNG " becomes "/2.png" after lowering and trimming,
            // matches ".png" and gives Image; a value such as "a.png?x=1" ends otherwise and stays
            // Text.
            string lowerValue = firstValue.ToLower().Trim();

            // 检查是否为图片类型（URL或常见图片扩展名）
            string[] imageExtensions = { ".jpg", ".png", ".bmp", ".tif", ".jpeg", ".webp" };
            foreach (string ext in imageExtensions)
            {
                if (lowerValue.EndsWith(ext))
                {
                    return ContainerType.Image;
                }
            }

            return ContainerType.Text;
        }

        private void SampleButton_Click(object sender, RoutedEventArgs e)
        {
            // 加载示例数据
            string sampleData = @"公司名,姓名,职务,电话,邮箱,地址,Logo
示例一号信息有限公司,王甲,诗人,13800000001,user01@sample.example,示例省甲市一路 p 座,http://images.sample.example/sample/images/2.png
示例二号传媒有限公司,王乙,总经理,13800000002,user02@sample.example,示例省乙市二路 n 座,http://images.sample.example/sample/images/3.png
示例三号电子科技有限公司,王丙,董事长,13800000003,user03@sample.example,示例省丙市三路 m 座,http://images.sample.example/sample/images/4.png
示例四号信息有限公司,王丁,业务员,13800000004,user04@sample.example,示例省丁市四路 q 座,http://images.sample.example/sample/images/5.png
示例五号信息有限公司,王戊,财务主管,13800000005,user05@sample.example,示例省戊市五路 T 座,http://images.sample.example/sample/images/6.png";

            // 解析CSV格式的示例数据
            string[] lines = sampleData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Lines are split on CR and LF with empty entries dropped, so both CRLF and LF endings
            // work; without a header plus at least one data row, all state stays unchanged.
            if (lines.Length < 2)
            {
                return;
            }

            _fieldNames = lines[0].Split(',').Select(f => f.Trim()).ToList();
            _dataRows = new List<List<string>>();

            // Fields are split on every comma with no quote handling; cells past the header count
            // are dropped and short rows stay short. The sample gives 7 headers and 5 rows, and
            // only the last column, whose first cell ends in .png, is detected as Image.
            for (int i = 1; i < lines.Length; i++)
            {
                string[] values = lines[i].Split(',');
                List<string> row = new List<string>();
                for (int j = 0; j < _fieldNames.Count && j < values.Length; j++)
                {
                    row.Add(values[j].Trim());
                }
                _dataRows.Add(row);
            }

            // 初始化映射列表
            _mappings.Clear();
            for (int i = 0; i < _fieldNames.Count; i++)
            {
                ContainerType detectedType = DetectFieldType(i, _dataRows);
                _mappings.Add(new FieldMapping
                {
                    FieldName = _fieldNames[i],
                    FieldIndex = i,
                    ContainerType = detectedType
                });
            }

            // 更新UI
            UpdateMappingGrid();
            // The step changes only after the grid has its items.
            _currentStep = 2;
            UpdateStepUI();
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Action actionTimeered = null;
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "Excel文件 (*.xls;*.xlsx)|*.xls;*.xlsx|所有文件 (*.*)|*.*";

                // Nothing happens if the user cancels the file dialog.
                if (dialog.ShowDialog() == true)
                {
                    // The busy indicator is switched off on each exit path that follows: the Excel
                    // check, the start of the callback, and both catch blocks.
                    loader.IsBusy = true;
                    // 检查是否安装了Excel
                    if (!ExcelParser.IsExcelInstalled())
                    {
                        MessageBox.Show("未检测到Excel，请安装Microsoft Excel后重试", "提示", MessageBoxButton.OK);
                        loader.IsBusy = false;
                        return;
                    }

                    int milliseconds = 500;
                    if (actionTimeered == null)
                    {
                        // The import itself runs in this callback, which is handed to
                        // UIHelper.SetTimeout with 500 ms; dialog.File is read inside it through
                        // the captured dialog.
                        actionTimeered = () =>
                        {
                            try
                            {
                            string filePath = dialog.File.FullName;
                            // _xlsPath receives the folder that contains the chosen file, not the
                            // file itself.
                            _xlsPath = dialog.File.DirectoryName;
                            // 导入Excel
                            var data = ExcelParser.ImportExcelToDictionary(filePath);
                            loader.IsBusy = false;
                            // Item1 is the header list and Item2 the data rows; an empty header
                            // list is reported as an empty or malformed file.
                            if (data.Item1.Count > 0)
                            {
                                _fieldNames = data.Item1;
                                _dataRows = data.Item2;
                                // More than 20 rows rejects the whole import: headers and rows are
                                // nulled, mappings are cleared, and the step stays as it was. For
                                // example, 21 rows fail and 20 pass.
                                if (_dataRows.Count() > 20)
                                {
                                    _fieldNames = null;
                                    _dataRows = null;
                                    _mappings.Clear();
                                    MessageBox.Show("一次添加的系列不超过20条记录");
                                    return;
                                }
                                _mappings.Clear();
                                for (int i = 0; i < _fieldNames.Count; i++)
                                {
                                    // Detection reads data.Item2, the same list just stored in
                                    // _dataRows.
                                    ContainerType detectedType = DetectFieldType(i, data.Item2);
                                    _mappings.Add(new FieldMapping
                                    {
                                        FieldName = _fieldNames[i],
                                        FieldIndex = i,
                                        ContainerType = detectedType
                                    });
                                }

                                // 更新UI到第二个步骤
                                UpdateMappingGrid();
                                _currentStep = 2;
                                UpdateStepUI();
                            }
                            else
                            {
                                MessageBox.Show("Excel文件为空或格式不正确", "提示", MessageBoxButton.OK);
                            }
                            }
                            catch (Exception ex)
                            {
                                // Catches errors thrown inside the callback; the outer catch
                                // covers the file dialog, the Excel check and the SetTimeout call.
                                loader.IsBusy = false;
                                MessageBox.Show("导入失败: " + ex.Message, "错误", MessageBoxButton.OK);
                            }
                        };
                    }
                    UIHelper.SetTimeout(milliseconds, actionTimeered);

                }
            }
            catch (Exception ex)
            {
                loader.IsBusy = false;
                MessageBox.Show("导入失败: " + ex.Message, "错误", MessageBoxButton.OK);
            }
        }

        private void SelectElementButton_Click(object sender, MouseButtonEventArgs e)
        {
            // The sender is the grid element whose Tag holds that row's FieldMapping; any other
            // sender is ignored.
            Grid targetGrid = sender as Grid;
            if (targetGrid == null)
            {
                return;
            }

            _currentEditingMapping = targetGrid.Tag as FieldMapping;
            if (_currentEditingMapping == null) {
                return;
            }

            // Candidates are filtered by the mapping's type and leave out elements that are
            // already claimed.
            var availableItems = GetAvailableContainerItems();
            SelectLayermenu1 newsltmen = new SelectLayermenu1(availableItems);
            // On a pick, the mapping's previous target is unflagged so it becomes available again,
            // then the new item is flagged and assigned; a null pick changes nothing.
            newsltmen.ItemSelected += (item) =>
            {
                if (item == null){
                    return;
                }
                if (_currentEditingMapping.TargetReplaceItem != null)
                {
                    _currentEditingMapping.TargetReplaceItem.IsChecked = false;
                }
                item.IsChecked = true;
                _currentEditingMapping.TargetReplaceItem = item;
            };
            // The selection menu is shown through NormalContextMenu, which receives the mouse
            // event arguments.
            NormalContextMenu ncm = new NormalContextMenu(newsltmen,e);
            ncm.Show();


        }

        private IEnumerable<ReplaceItem> GetAvailableContainerItems()
        {
            // The filter is lazy, so IsChecked is read when the menu enumerates it. Text mappings
            // offer containers and strings but not BaseImage; any other type offers containers and
            // images but not strings. The test compares exact runtime types, so a subclass of
            // BaseImage still appears for Text.
            switch (_currentEditingMapping.ContainerType)
            {
                case ContainerType.Text:
                    return _layerObjects.Where(p => p.CheckObject.GetType() != typeof(BaseImage) && p.IsChecked == false);
                default:
                    return _layerObjects.Where(p => p.CheckObject.GetType() != typeof(string) && p.IsChecked == false);
            }
        }

        private void ElementListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void RemoveMapping(object parameter)
        {
            // Parameters that are not a FieldMapping are ignored.
            FieldMapping mapping = parameter as FieldMapping;
            if (mapping != null)
            {
                _mappings.Remove(mapping);
            }
        }

        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            // 验证是否所有映射都已设置
            var validMappings = _mappings.Where(m => m.TargetReplaceItem != null).ToList();
            // Only mappings with a target count; unmapped columns are left out of the result.
            if (validMappings.Count == 0)
            {
                MessageBox.Show("请至少设置一个字段映射", "提示", MessageBoxButton.OK);
                return;
            }
            
            // 保存映射配置：为每一行数据生成一个映射配置列表
            ReplaceMappings = new List<List<KeyValuePair<object, string>>>();
            
            // 根据数据行生成映射配置
            for (int rowIdx = 0; rowIdx < _dataRows.Count; rowIdx++)
            {
                // Example: 5 data rows and 2 mapped columns give 5 inner lists of 2 pairs each; a
                // cell missing from a short row is skipped, so that row's list is shorter.
                List<KeyValuePair<object, string>> currentRowMapping = new List<KeyValuePair<object, string>>();
                
                foreach (FieldMapping mapping in validMappings)
                {
                    int fieldIdx = mapping.FieldIndex;
                    if (fieldIdx >= 0 && fieldIdx < _dataRows[rowIdx].Count)
                    {
                        string fieldValue = _dataRows[rowIdx][fieldIdx];
                        currentRowMapping.Add(new KeyValuePair<object, string>(mapping.TargetReplaceItem.CheckObject, fieldValue));
                    }
                }

                ReplaceMappings.Add(currentRowMapping);
            }


            // The mapping collection is released once ReplaceMappings is built; the caller reads
            // the result from ReplaceMappings.
            _mappings = null;
            // 返回确认结果
            DialogResult = true;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way sets no DialogResult and leaves ReplaceMappings untouched.
            Close();
        }

        private void removeButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears one row's target and unflags it so other mappings can choose that element
            // again; the button's Tag must hold the FieldMapping.
            var currentmap = (sender as Button).Tag as FieldMapping;
            if (currentmap.TargetReplaceItem != null)
            {
                currentmap.TargetReplaceItem.IsChecked = false;
            }
            currentmap.TargetReplaceItem = null;
        }
    }
}
