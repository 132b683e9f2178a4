/*
 * Data shapes for file records exchanged with a web service. Three serializable classes hold
 * fields named after the service's snake_case keys, and PostFileForm packs an upload into a Unity
 * WWWForm. PostFileForm has constructors with and without additional resources.
 */
using System;
using UnityEngine;

namespace LanteMex.Utilities.Web
{
    [Serializable]
    public class FileData
    {
        public int id;
        public string unique_hash;
        public string name;
        public string thumbnail;
        public string file;
        public string file_type;
        public string additional_resources;
        public string created_at;
        public string updated_at;
    }

    [Serializable]
    public class ResultGetFileData
    {
        public int id;
        public int user_id;
        public string unique_hash;
        public string name;
        public string file;
        public string thumbnail;
        public string additional_resources;
        public long size;
        public string file_type;
        public string created_at;
        public string updated_at;
    }

    [Serializable]
    public class ResultPostFileData
    {
        public int id;
        public string unique_hash;
        public string file_path;
        public string additional_resources_path;
        public string name;
        public string thumbnail;
        public long occupied_size;
    }

    /// <summary>
    /// additional_resources stays null when the four-argument constructor is used, and ToWWWForm
    /// then leaves that field out of the form.
    /// </summary>
    public class PostFileForm
    {
        public byte[] file;
        public string name;
        public byte[] thumbnail;
        public byte[] additional_resources;
        public string file_type;

        public PostFileForm(byte[] file, string name, byte[] thumbnail, string file_type)
        {
            this.file = file;
            this.name = name;
            this.thumbnail = thumbnail;
            this.additional_resources = null;
            this.file_type = file_type;
        }

        public PostFileForm(byte[] file, string name, byte[] thumbnail, byte[] additional_resources, string file_type)
        {
            this.file = file;
            this.name = name;
            this.thumbnail = thumbnail;
            this.additional_resources = additional_resources;
            this.file_type = file_type;
        }

        public WWWForm ToWWWForm()
        {
            WWWForm form = new WWWForm();
            form.AddBinaryData("file", this.file);
            form.AddField("name", this.name);
            form.AddBinaryData("thumbnail", this.thumbnail);
            if (this.additional_resources != null)
            {
                form.AddBinaryData("additional_resources", this.additional_resources);
            }
            form.AddField("file_type", this.file_type);
            return form;
        }

        /// <summary>
        /// Adds the file length in bytes divided by 1024 to currentStorage and returns true when
        /// the sum exceeds maxStorage, so both limits must be in that same unit. Example:
        /// currentStorage 99 and maxStorage 100 with a 2048-byte file gives 99 + 2 = 101, which
        /// returns true; a 1024-byte file gives exactly 100, which returns false.
        /// </summary>
        public bool CheckStorageSize(long currentStorage, long maxStorage)
        {
            return currentStorage + (this.file.Length / 1024f) > maxStorage ? true : false;
        }
    }
}
