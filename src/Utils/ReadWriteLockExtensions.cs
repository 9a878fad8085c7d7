/*
 * Wraps ReaderWriterLockSlim entry and exit in disposable objects, so a using block around
 * ReadLock() or WriteLock() releases the lock when the block ends. ReadLock takes an upgradeable
 * read lock, which only one thread can hold at a time, though plain readers may run alongside it.
 */
using System;
using System.Threading;

namespace SelroRix.Automation.Framework.Utils
{
    sealed class ReaderLock : IDisposable
    {
        bool m_readLockIsHeld;

        ReaderWriterLockSlim m_lock;

        public ReaderLock(ReaderWriterLockSlim lockSlim)
        {
            m_lock = lockSlim;

            // Doing the work inside finally keeps a thread abort from landing between taking the
            // lock and setting the flag.
            try { }
            finally
            {
                m_lock.EnterUpgradeableReadLock();
                m_readLockIsHeld = true;
            }
        }

        public void Dispose()
        {
            try { }
            finally
            {
                Thread.MemoryBarrier();
                // The flag makes a second Dispose a no-op rather than an attempt to exit the lock
                // twice.
                if (m_readLockIsHeld)
                {
                    m_lock.ExitUpgradeableReadLock();
                    m_readLockIsHeld = false;
                }

                m_lock = null;
            }
        }
    }

    sealed class WriterLock : IDisposable
    {
        bool m_writeLockIsHeld;

        ReaderWriterLockSlim m_lock;

        public WriterLock(ReaderWriterLockSlim lockSlim)
        {
            m_lock = lockSlim;

            try { }
            finally
            {
                m_lock.EnterWriteLock();
                m_writeLockIsHeld = true;
            }
        }

        public void Dispose()
        {
            try { }
            finally
            {
                Thread.MemoryBarrier();
                // As with the reader, the flag guards against releasing the write lock twice.
                if (m_writeLockIsHeld)
                {
                    m_lock.ExitWriteLock();
                    m_writeLockIsHeld = false;
                }

                m_lock = null;
            }
        }
    }

    static class ReaderWriterLockExtensions
    {
        public static IDisposable ReadLock(this ReaderWriterLockSlim rwLock)
        {
            return new ReaderLock(rwLock);
        }

        public static IDisposable WriteLock(this ReaderWriterLockSlim rwLock)
        {
            return new WriterLock(rwLock);
        }
    }
}
