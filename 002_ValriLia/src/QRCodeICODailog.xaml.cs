/*
 * Shows two built-in icons plus the icons loaded by GetCurrentQRICOesQuery through a RIA Services
 * domain context, and can submit a new icon record. The constructor starts the load, and
 * ProductLoadedIDCallback binds the result. loadico_click adds an entity and submits it, and
 * Releasereturn reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ValriLia.Web.Services;
using ValriLia.Web.Models;
using System.ServiceModel.DomainServices.Client;
using System.Windows.Interop;

namespace ValriLia
{
    public partial class QRCodeICODailog : FloatableWindow
    {
        QRCodeDomainContext qrcontext;
        public QRCodeICODailog()
        {
            // Added before InitializeComponent so that a StaticResource lookup for ICOAddress in
            // the XAML can find it while parsing. {0} takes an icon file name such as weixin.png.
            this.Resources.Add("ICOAddress", "http://icons.example/ico/{0}");
            InitializeComponent();
            List<QRICO> _sysqricos = new List<QRICO>();
            _sysqricos.Add(new QRICO() { ICOFileName = "weixin.png" });
            _sysqricos.Add(new QRICO() { ICOFileName = "weixin1.png" });
            sysicosl.ItemsSource = _sysqricos;
            this.Loaded+=new RoutedEventHandler(QRCodeICODailog_Loaded);
            qrcontext=new QRCodeDomainContext ();
            // The load is asynchronous, so icos stays empty until the callback runs.
            qrcontext.Load<QRICO>(qrcontext.GetCurrentQRICOesQuery(), ProductLoadedIDCallback, null);
        }


        private void ProductLoadedIDCallback(LoadOperation<QRICO> obj)
        {
            if (obj.HasError)
            {
                MessageBox.Show(obj.Error.Message);
                // Marking the error handled keeps the failed load from being rethrown as an
                // unhandled exception.
                obj.MarkErrorAsHandled();
                return;
            }
            icos.ItemsSource=obj.AllEntities;
        }




        void QRCodeICODailog_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void loadico_click(object sender, RoutedEventArgs e)
        {
            QRICO newrec;
            newrec=new QRICO();
            newrec.UserID = Guid.Parse("32a80f18-617a-4941-a1ae-2332c42e046b");
            newrec.ICOFileName = "abc.png";
            // The entity stays pending in the context until SubmitChanges, and newrec is passed as
            // user state.
            qrcontext.QRICOs.Add(newrec);
            qrcontext.SubmitChanges(Releasereturn,newrec);
        }
        void Releasereturn(SubmitOperation lo)
        {
            if (lo.Error != null)
            {
                // RejectChanges drops the pending add so a later submit does not send it again.
                qrcontext.RejectChanges();
                //                "Submit operation failed. " ->"操作失败\r\n"
                string str = lo.Error.Message.Replace("Submit operation failed. ", "操作失败\r\n");
                MessageBox.Show(str);
                lo.MarkErrorAsHandled();
            }
            else
            {
                MessageBox.Show("上传成功！");
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
