/*
 * Groups one stat's customer lines into low, mid and high grade lists.
 */
using System.Collections.Generic;

namespace Customer
{
    [System.Serializable]
    public struct DialogueSet
    {
        public List<string> lowGradeLines;      // grade 1-2
        public List<string> midGradeLines;      // grade 3-4
        public List<string> highGradeLines;     // grade 5
    }
}
