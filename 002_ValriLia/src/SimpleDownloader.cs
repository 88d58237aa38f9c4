/*
 * Starts an asynchronous read of one named resource, appending the file name to a fixed base
 * address, and clears its client reference when the read completes.
 */
using System;
using System.Net;
using System.IO.IsolatedStorage;
using System.Windows.Browser;
using System.Runtime.Serialization.Json;

namespace  ValriLia
{
    public class SimpleDownloader
    {
        WebClient webClient;
        string filename ;
        public SimpleDownloader(string _filename, string resourcetype)
        {
            filename = _filename;
        }

        public void Start(bool multidown)
        {
           
            downfromWebSite();
        }

        private void downfromWebSite()
        { 
            
            // Each Start creates a new WebClient, and the completion handler is attached before
            // the read begins.
            webClient=new WebClient();

            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
           
                  webClient.OpenReadAsync(new Uri("http://resources.example/rd/"+filename), null);

        }

        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            webClient = null;
            return;
        }



    }
}
