/*
 * Read-only list of saved logins, kept unique by UserId and created together with the district
 * list. Both Add overloads end in Add(LoginCredentials), which ignores null or invalid credentials
 * and removes any entry with the same UserId before appending. The newest credentials for a user
 * are therefore always last. Removal by user id or by reference goes through IndexOf and then
 * RemoveAt, which turns a -1 into a false result instead of an exception.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades
{
    using Models;

    public class LoginCredentialsCollection : IReadOnlyList<LoginCredentials>
    {
        /// <summary>
        /// Stored and exposed for callers; the collection itself never reads it.
        /// </summary>
        private Districts p_districts;
        private List<LoginCredentials> p_items;

        public Districts Districts
        {
            get
            {
                return p_districts;            
            }
        }

        public LoginCredentialsCollection(
            Districts districts
            )
        {
            p_items = new List<LoginCredentials>();
            p_districts = districts;
        }

        /// <summary>
        /// Creates credentials whose Parent is this collection but does not store them.
        /// </summary>
        public LoginCredentials GetTempCredentials(
            DistrictUrl districtUrl,
            string username,
            string password,
            string schoolName,
            string schoolId
            )
        {
            return new LoginCredentials(this, districtUrl, username, password, schoolName, schoolId);
        }

        /// <summary>
        /// Returns the new object even when Add rejects it as invalid, so the result may not be in
        /// the list.
        /// </summary>
        public LoginCredentials Add(
             DistrictUrl districtUrl,
            string username,
            string password,
            string schoolName,
            string schoolId
            )
        {
            LoginCredentials credentials = new LoginCredentials(this, districtUrl, username, password, schoolName, schoolId);
            Add(credentials);
            return credentials;
        }

        public void Add(LoginCredentials credentials)
        {
            if (credentials != null && credentials.IsValid())
            {
                int index = IndexOf(credentials.UserId);

                // Replacement moves the user to the end. For example, [A, B, C] plus a new B with
                // B's UserId gives [A, C, B'].
                if (index > -1)
                {
                    // remove the old credentials with the same userid
                    p_items.RemoveAt(index);
                }

                // add the new credentials
                p_items.Add(credentials);
            }
        }

        /// <summary>
        /// Exact ordinal comparison. Each entry's UserId string is rebuilt on every check.
        /// </summary>
        public int IndexOf(string userId)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].UserId == userId)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reference equality, so a separate object with identical values is not found.
        /// </summary>
        public int IndexOf(LoginCredentials credentials)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (ReferenceEquals(this[i], credentials))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Bounds-checked removal that returns false for -1 or any other out-of-range index, which
        /// both Remove overloads rely on.
        /// </summary>
        public Boolean RemoveAt(int index)
        {
            if (ValidIndex(index))
            {
                p_items.RemoveAt(index);
                return true;
            }
            return false;
        }

        public bool ValidIndex(int index)
        {
            return (index >= 0 && index < Count);
        }

        public Boolean Remove(String userId)
        {
            return RemoveAt(IndexOf(userId));
        }

        public bool Remove(LoginCredentials credentials)
        {
            return RemoveAt(IndexOf(credentials));
        }

        public void Clear()
        {
            p_items.Clear();
        }

        public IEnumerator<LoginCredentials> GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return p_items.GetEnumerator();
        }

        public LoginCredentials this[int index]
        {
            get { return p_items[index]; }
        }

        public Int32 Count
        {
            get { return p_items.Count; }
        }
    } // end class
} // end namespace
