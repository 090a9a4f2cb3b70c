/*
 * Keeps a per-thread stack of live connection scopes. Each scope pushes itself when it is
 * constructed, and Dispose pops the top entry. Current is therefore the innermost scope created on
 * the calling thread that has not yet been disposed.
 */
using System;
using System.Data.SqlClient;
using Jalmevo.Shared.QueryObjects.Interfaces;
using System.Collections.Generic;

namespace RalleTro.WELTERIX.Common.DALC
{
    /// <summary>Когда область действует, при обращении к базе данных будет использоваться переданное подключение вместо создания нового</summary>
    public abstract class ConnectionScopeBase : IConnectionScope
    {
        #region static 

        /// <summary>
        /// ThreadStatic, so each thread gets its own stack. It is created lazily on first access
        /// because a field initializer would run only for the first thread.
        /// </summary>
        [ThreadStatic] private static Stack<ConnectionScopeBase> _theConnectionScopeStack;
        private static Stack<ConnectionScopeBase> ConnectionScopeStack {
            get { return _theConnectionScopeStack ?? (_theConnectionScopeStack = new Stack<ConnectionScopeBase>()); }
        }

        private static void PushToStack(ConnectionScopeBase connectionScope) {
            ConnectionScopeStack.Push(connectionScope);
        }
        private static void PopFromStack() {
            if (ConnectionScopeStack.Count > 0) {
                ConnectionScopeStack.Pop();
            }
        }
        #endregion

        public abstract SqlConnection Connection {get;}

        /// <summary>Конструктор</summary>
        protected ConnectionScopeBase() {
            PushToStack(this);
        }

        public static ConnectionScopeBase Current {
            get {
                return ConnectionScopeStack.Count <= 0
                    ? null
                    : ConnectionScopeStack.Peek();
            }
        }

        /// <summary>
        /// Pops whatever is on top rather than this instance, so nested scopes must be disposed in
        /// reverse order of creation for Current to stay right.
        /// </summary>
        public virtual void Dispose() {
            PopFromStack();
        }
    }
}
