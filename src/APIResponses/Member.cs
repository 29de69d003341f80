using System;

namespace APIResponses
{
    [Serializable]
    public class Member
    {
        public string userId;
        public string name;
        public bool isLeader;
    }
}
