/*
 * Holds one position's H and V values, an image file name and whether that file exists, formatted
 * as text.
 */
using Newtonsoft.Json;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using OpenCvSharp;

namespace TORDAVAN.UserClient.Commands
{
    internal struct SequencePosition
    {
        public float H { get; set; }
        public float V { get; set; }
        public string Filename { get; set; }
        public bool FileExists {  get; set; }

        public override string ToString()
        {
            // E.g. H=1, V=2, a.pus and an existing file give "H=1, V=2: a.pus (exists)".
            var result = FileExists ? $"H={H}, V={V}: {Filename} (exists)" : $"H={H}, V={V}: {Filename}";
            return result;
        }
    }

}
