/*
 * Sends a file to an upload service through an asynchronous service client, one chunk of at most 4
 * MB at a time. UploadAdvanced(filename, extname) creates a GUID that goes with every chunk and
 * starts at offset 0. Each completion callback uses the server's returned value as the next start
 * offset. When a read returns no bytes, the stream and the channel factory are closed, and the
 * factory's Closed event raises UploadFinished unless the file is marked deleted. An error or a
 * result of -1 shows a message and sets the file to the error state, and no further chunk is sent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValriLia.ServiceReference5;


namespace ValriLia
{
    public class UploadSetting
    {
        public UploadSetting() { }
        public static string UploadHandlerUrl = "https://api.upload-service.example/oss/uploadFile";
        /// <summary>
        /// 100 MB, that is 104,857,600 bytes.
        /// </summary>
        public static int maxFileLength = 1024 * 1024 * 100;
    }

    public class FileUploader
    {
        private bool _firstChunk = true;
        private UserFile _file;
        private long _dataLength;
        private long _dataSent;
        private UploadServiceClient _client;
        private string _initParams;
        private string _filename;
        private string _extname;
        private bool _lastChunk = false;
        private bool _isjpg = false;

        public FileUploader(UserFile file, bool isjpg)
        {
            _file = file;
            _isjpg = isjpg;
            _dataLength = _file.FileStream.Length;
            _dataSent = 0;
            // Each uploader has its own client: the completion handler drives the chunk loop, and
            // closing the channel factory signals that the upload is finished.
            _client = WcfFactory<UploadServiceClient, IUploadService>.CreateServiceClient();
            _client.StoreFileAdvanced2Completed += new EventHandler<StoreFileAdvanced2CompletedEventArgs>(_client_StoreFileAdvanced2Completed);
            _client.ChannelFactory.Closed += new EventHandler(ChannelFactory_Closed);

        }
        void ChannelFactory_Closed(object sender, EventArgs e)
        {
            ChannelIsClosed();
        }

        void _client_CancelUploadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            _client.ChannelFactory.Close();
        }

        private void ChannelIsClosed()
        {
            // 如果file不是被删除的，告诉外面文件传完了
            if (_file.IsDeleted == false && UploadFinished != null)
                UploadFinished(this, null);
        }

        public void CancelUpload()
        {
        }

        public event EventHandler UploadFinished;

        public void UploadAdvanced(string filename, string extname)
        {
            _initParams = Guid.NewGuid().ToString();
            _filename = filename;
            _extname = extname;
            UploadAdvanced(0);
        }

        private void UploadAdvanced(long start)
        {
            if (start == 0)
            {
                _firstChunk = true;
            }
            // Remaining bytes, capped at 4 MB. Example: a 10 MB file is read as 4, 4 and 2 MB
            // chunks. When the server then returns 10 MB as the next start, blockCount is 0, the
            // read returns 0 and the upload ends.
            int blockCount = (int)Math.Min(1024 * 1024 * 4, _dataLength - start);
            byte[] content = new byte[blockCount];
            if (start != 0)
            {
                // Later chunks seek to the offset the server returned, and _dataSent is reset to
                // it, so the reported progress follows the server's position.
                _file.FileStream.Seek(start, System.IO.SeekOrigin.Begin);
                _dataSent = start;
            }
            int readBytes = _file.FileStream.Read(content, 0, content.Length);
            if (readBytes == 0)
            {
                // 读到了文件尾
                _file.FileStream.Dispose();
                _file.FileStream.Close();
                _client.ChannelFactory.Close();
            }
            else
            {
                _dataSent += readBytes;
                // The flag is set once the counted bytes reach the full length and goes out with
                // that chunk; nothing clears it afterwards.
                if (_dataSent == _dataLength)
                {
                    _lastChunk = true;
                }
                
                _client.StoreFileAdvanced2Async(_filename, _extname, content, _dataLength, _initParams, _firstChunk, _lastChunk, start);
               
                // Cleared after the send, so only the chunk at offset 0 carries the first-chunk
                // flag.
                _firstChunk = false;
                
                OnProgressChanged();
            }
        }

        private void OnProgressChanged()
        {
            _file.BytesUploaded = _dataSent;
        }

        private void _client_StoreFileAdvanced2Completed(object sender, StoreFileAdvanced2CompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message);
                _file.State = Constants.FileStates.Error;
            }
            else if (e.Result == -1) // server端标示同时传一个文件
            {
                MessageBox.Show("不能同时传同一文件");
                _file.State = Constants.FileStates.Error;
            }
            else
            {
                // For a deleted file no next chunk is requested and the chain stops at this
                // offset.
                if (_file.IsDeleted == false)
                    UploadAdvanced(e.Result);
            }
        }
    }
}
