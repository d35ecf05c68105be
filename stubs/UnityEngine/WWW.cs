// Stand-in for the game engine (not rebuilt): WWW makes a real HTTP request (GET, or POST with a
// WWWForm); error stays null on success. Form fields are url-encoded, multipart once binary data
// is added.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>
        /// Requests fail after ten seconds, with the exception's message in error; Unity's WWW has
        /// no such limit.
        /// </summary>
        private static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private volatile bool done;
        public string error;
        public string text = string.Empty;
        public byte[] bytes = new byte[0];

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            Task.Run(() => Send(url, form));
        }

        public bool isDone
        {
            get { return done; }
        }

        private async Task Send(string url, WWWForm form)
        {
            try
            {
                HttpResponseMessage response = form == null ? await client.GetAsync(url) : await client.PostAsync(url, form.Content());
                bytes = await response.Content.ReadAsByteArrayAsync();
                text = System.Text.Encoding.UTF8.GetString(bytes);
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
        }
    }

    public class WWWForm
    {
        private List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private List<Tuple<string, byte[], string>> files = new List<Tuple<string, byte[], string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            files.Add(Tuple.Create(fieldName, contents, fileName));
        }

        internal HttpContent Content()
        {
            if (files.Count == 0)
                return new FormUrlEncodedContent(fields);
            MultipartFormDataContent multipart = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in fields)
                multipart.Add(new StringContent(field.Value), field.Key);
            foreach (Tuple<string, byte[], string> file in files)
                multipart.Add(new ByteArrayContent(file.Item2), file.Item1, file.Item3);
            return multipart;
        }
    }
}
