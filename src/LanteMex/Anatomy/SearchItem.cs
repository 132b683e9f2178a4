using LanteMex.Anatomy;

namespace LanteMex.Anatomy
{

    public class SearchItem : System.IComparable<SearchItem>
    {
        /// <summary>
        /// Items are ordered by SystemIndex, then GroupChar, then GroupIndex. Id is not compared,
        /// so different ids with the same three keys compare equal. GroupChar uses
        /// string.CompareTo, which is culture-sensitive.
        /// </summary>
        public int CompareTo(SearchItem other)
        {
            if (SystemIndex.CompareTo(other.SystemIndex) < 0)
            {
                //This is before other
                return -1;
            }
            else if (SystemIndex.CompareTo(other.SystemIndex) > 0)
            {
                //This is after other
                return 1;
            }
            else
            {
                //-->Here our systemindex is equal to other index
                if (GroupChar.CompareTo(other.GroupChar) < 0)
                {
                    //This is before other
                    return -1;
                }
                else if (GroupChar.CompareTo(other.GroupChar) > 0)
                {
                    //This is after other
                    return 1;
                }
                else
                {
                    //-->Here our groupchar is equal to other groupchar
                    if (GroupIndex.CompareTo(other.GroupIndex) < 0)
                    {
                        //This is before other
                        return -1;
                    }
                    else if (GroupIndex.CompareTo(other.GroupIndex) > 0)
                    {
                        //This is after other
                        return 1;
                    }
                    else
                    {
                        //Here our groupid is equal to otrher groupid
                        return 0;
                    }
                }
            }
        }
        public string Id;

        /// <summary>
        /// level=0 is system
        /// level=1 to level=5 are groups
        /// level=6 is part
        /// level=7 is anything else
        /// </summary>
        public byte Level;

        public const byte PART_LEVEL = 6;

        public int SystemIndex;
        public string GroupChar;
        public int GroupIndex;
        public SearchItem(string id)
        {
            Id = id;
            // For a group id, the level is set by its trailing zeros: six zeros give level 0, down
            // to one zero for level 5. Checks run from most zeros to fewest, so the first match
            // wins. Parts and subparts never get a group level. Ids shorter than six characters
            // throw.
            if (id.Substring(id.Length - 2 - 4, id.Length - (id.Length - 2 - 4)) == "000000"
                && (IsGroup(id)))
            {
                Level = 0;
            }
            else if (id.Substring(id.Length - 2 - 3, id.Length - (id.Length - 2 - 3)) == "00000"
                && (IsGroup(id)))
            {
                Level = 1;
            }
            else if (id.Substring(id.Length - 2 - 2, id.Length - (id.Length - 2 - 2)) == "0000"
                && (IsGroup(id)))
            {
                Level = 2;
            }
            else if (id.Substring(id.Length - 2 - 1, id.Length - (id.Length - 2 - 1)) == "000"
                && (IsGroup(id)))
            {
                Level = 3;
            }
            else if (id.Substring(id.Length - 2 - 0, id.Length - (id.Length - 2 - 0)) == "00"
                && (IsGroup(id)))
            {
                Level = 4;
            }
            else if (id.Substring(id.Length - 2 + 1, id.Length - (id.Length - 2 + 1)) == "0"
                && (IsGroup(id)))
            {
                Level = 5;
            }
            else if ((IsPart(id)))
            {
                Level = 6;
            }
            else
            {
                Level = 7;
            }
            // The id layout is fixed: a two-digit system index, one group character, and the last
            // five characters as the group index. For example, "02B00340" gives 2, "B" and 340,
            // and level 5 if it is not a part. Non-digits in the parsed ranges throw.
            SystemIndex = int.Parse(id.Substring(0, 2));
            GroupChar = id[2].ToString();
            GroupIndex = int.Parse(id.Substring(id.Length - 5, id.Length - (id.Length - 5)));
        }
        private bool IsGroup(string id)
        {
            // The info dictionaries are keyed with an "N" prefix that search ids lack.
            bool isGroup = !AnatomyModuleManager.Instance.AnatomyDataManager._PartInfos.ContainsKey("N" + id) //Whether id is a part
                && !AnatomyModuleManager.Instance.AnatomyDataManager._SubPartInfos.ContainsKey("N" + id); //Whether id is a subpart (muscle)
            return isGroup;
        }
        private bool IsPart(string id)
        {
            bool isPart = AnatomyModuleManager.Instance.AnatomyDataManager._PartInfos.ContainsKey("N" + id); //Whether id is a part
            return isPart;
        }

        public bool IsPart()
        {
            return AnatomyModuleManager.Instance.AnatomyDataManager._PartInfos.ContainsKey("N" + Id); //Whether id is a part
        }
        public bool IsSystem()
        {
            return Level == 0;
        }
        /// <summary>
        /// True for levels 0 to 6. Level 7 holds subparts and ids that fit no other level.
        /// </summary>
        public bool IsNotSubPart()
        {
            return Level < 7;
        }
    }

}
