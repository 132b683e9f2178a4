/*
 * Serializable shapes for login replies. LoginData carries license details, an expiry and feature
 * fields. LoginSeatData carries seat counts instead. LoginAllData merges either one into a single
 * shape. LoginResponse<T> wraps a payload with message, code and status strings, and
 * LoginResponseWithouData has only those three strings.
 */
using System;
using UnityEngine;

namespace LanteMex.Utilities.Web
{
    [Serializable]
    public class LoginData
    {
        public string[] language;
        public string network;
        public string version;
        public string license_type;
        public string expires;
        public int release_year;
        public int xrimagingpro;
        public int assetmanagment;
        public string examverse;
        public int igloo;
    }
    [Serializable]
    public class LoginSeatData
    {
        public string[] language;
        public string network;
        public string version;
        public string license_type;
        public int seats_occupied;
        public int seats_total;
        public int release_year;
    }
    /// <summary>
    /// Combined view of both login shapes, so callers can read one type whichever reply arrived;
    /// each constructor fills the fields its source lacks with fixed values.
    /// </summary>
    public class LoginAllData
    {
        public string[] language;
        public string network;
        public string version;
        public string license_type;
        public int xrimagingpro;
        public int assetmanagment;
        public string examverse;
        public int igloo;
        public string expires;
        public int seats_occupied;
        public int seats_total;
        public int release_year;

        /// <summary>
        /// Built from license data: copies every field LoginData shares with this class and sets
        /// both seat counts to 0, because LoginData carries no seat information.
        /// </summary>
        public LoginAllData(LoginData loginData)
        {
            this.language = loginData.language;
            this.network = loginData.network;
            this.version = loginData.version;
            this.license_type = loginData.license_type;
            this.expires = loginData.expires;
            this.release_year = loginData.release_year;
            this.seats_occupied = 0;
            this.seats_total = 0;
            this.xrimagingpro = loginData.xrimagingpro;
            this.assetmanagment = loginData.assetmanagment;
            this.examverse = loginData.examverse;
            this.igloo = loginData.igloo;
        }
        /// <summary>
        /// Built from seat data: copies the shared fields and the two seat counts. Fields
        /// LoginSeatData lacks get fallbacks: a constant expires string, 0 for xrimagingpro and
        /// assetmanagment, and "no" for examverse.
        /// </summary>
        public LoginAllData(LoginSeatData loginSeatData)
        {
            this.language = loginSeatData.language;
            this.network = loginSeatData.network;
            this.version = loginSeatData.version;
            this.license_type = loginSeatData.license_type;
            this.expires = "2020-1-1";
            this.release_year = loginSeatData.release_year;
            this.seats_occupied = loginSeatData.seats_occupied;
            this.seats_total = loginSeatData.seats_total;
            this.xrimagingpro = 0;
            this.assetmanagment = 0;
            this.examverse = "no";
        }
    }
    [Serializable]
    public class LoginResponse<T>
    {
        public T data;
        public string message;
        public string code;
        public string status;
    }
    [Serializable]
    public class LoginResponseWithouData
    {
        public string message;
        public string code;
        public string status;
    }
}
