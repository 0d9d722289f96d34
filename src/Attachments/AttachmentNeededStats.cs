/*
 * Holds a target value for each of elegance, scare and humor, each paired with a moreThan flag.
 */
using System;
using Attachments;
using UnityEngine;

namespace Attachments
{
    [Serializable]
    public struct AttachmentNeededStats
    {
        public bool moreThanElegance;
        public float elegance;
        
        public bool moreThanScare;
        public float scare;
        
        public bool moreThanHumor;
        public float humor;
    }
}
