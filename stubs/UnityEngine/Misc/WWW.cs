// Stand-in for the Unity engine: WWWForm (URL-encoded form body) and WWW (a real HTTP GET through System.Net.Http).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly StringBuilder m_body = new StringBuilder();
        public void AddField(string fieldName, string value)
        {
            if (m_body.Length > 0) m_body.Append('&');
            m_body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data { get { return Encoding.UTF8.GetBytes(m_body.ToString()); } }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
    }

    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient s_client = new HttpClient();
        readonly Task<byte[]> m_task;

        public WWW(string url) { m_task = s_client.GetByteArrayAsync(url); }
        public override bool keepWaiting { get { return !m_task.IsCompleted; } }
        public int bytesDownloaded { get { return m_task.IsCompletedSuccessfully ? m_task.Result.Length : 0; } }
        public string error { get { return m_task.IsFaulted ? m_task.Exception.GetBaseException().Message : null; } }
        /// <summary>
        /// Gives a blank 2x2 texture whatever was downloaded; Unity decodes the downloaded image.
        /// </summary>
        public Texture2D texture { get { return new Texture2D(2, 2); } }
    }
}
