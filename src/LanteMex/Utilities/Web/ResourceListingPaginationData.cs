/*
 * Generic serializable envelopes for web replies and paged listings. RequestBody and ResponseBody
 * differ in their status type: a string status with an int code, versus an int status with a
 * message. PagedData<T> mirrors a paginated result with page numbers, item range, page URLs and
 * totals. FileListingPagedData adds occupied_size, which DeleteResponce also returns.
 */
using System;
using System.Linq;
using UnityEngine;

namespace LanteMex.Utilities.Web
{
    [Serializable]
    public class RequestBody<T>
    {
        public string status;
        public int code;
        public T data;
    }

    [Serializable]
    public class ResponseBody<T>
    {
        public int status;
        public string message;
        public T data;
    }

    [Serializable]
    public class GenericResponceData
    {
        public string status;
        public string message;
    }

    [Serializable]
    public class PagedData<T>
    {
        public int current_page;
        public T[] data;
        public string first_page_url;
        public int from;
        public int last_page;
        public string last_page_url;
        public string next_page_url;
        public string path;
        public int per_page;
        public string prev_page_url;
        public int to;
        public int total;
    }

    [Serializable]
    public class FileListingPagedData<T> : PagedData<T>
    {
        public long occupied_size;
    }

    public class DeleteResponce
    {
        public int status;
        public string message;
        public long occupied_size;
    }
}
