/*
 * Keeps per-domain queues of URLs in the static synchronized Hashtable TaskDomain and runs them on
 * worker threads. Add enqueues a URL and starts STA threads running DoWork up to
 * XMLSGlobal.MaxThreads; each thread dequeues under task.lockObj and passes every URL to OnRun
 * until the queue is empty. The thread that brings the running count to zero, if a Complete URL is
 * set, schedules a one-shot TaskTimer that removes the domain entry and runs that URL. OnRunTask,
 * the default OnRun, loads and runs a script for the URL and reports output or errors through
 * AppCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using XMLSCore;
using WELVINIA;

namespace XMLSTag
{
    /// <summary>
    /// 目标下载种类
    /// </summary>
    public class XMLSTask
    {
        //任务队列
        public Queue TaskQueue = Queue.Synchronized(new Queue());

        //正在执行的任务数量
        public int CurrentTask = 0;

        //完成时的地址
        public string Complete = null;

        //当前地址的域名
        public string Domain;

        //完成后重复执行间隔
        public double Interval = 2000;//2秒钟

        //对象锁
        public object lockObj = new object();

        /// <summary>
        /// 停止所有域名的任务
        /// </summary>
        public static void StopAll()
        {
            lock (TaskDomain)
            {
                // Clearing the table drops only the lookups; running threads keep their task
                // object and drain its queue, and pending timers still fire.
                TaskDomain.Clear();
            }
        }

        /// <summary>
        /// 设置所有任务完成后使用的地址
        /// </summary>
        public static void SetOnComplete(string domain,string url,double interval)
        {          
            lock (TaskDomain)
            {
                // Hashtable's indexer returns null for a missing key, so the first call for a
                // domain creates its entry.
                object item = TaskDomain[domain];
                if (item == null)
                {
                    XMLSTask task = new XMLSTask();
                    task.Domain = domain;
                    task.Complete = url;
                    task.Interval = interval;
                    TaskDomain[domain] = task;
                }
                else
                {
                    XMLSTask task = (XMLSTask)item;
                    task.Complete = url;
                    task.Interval = interval;
                }
            }
        }

        /// <summary>
        /// 添加地址
        /// </summary>
        public static void Add(string domain, string url)
        {
            XMLSTask task;
            // The lookup or creation finishes under TaskDomain's lock, which is released before
            // lockObj is taken, so this method never holds both locks at once.
            lock (TaskDomain)
            {
                object item = TaskDomain[domain];
                if (item == null)
                {
                    task = new XMLSTask();
                    task.Domain = domain;
                    TaskDomain[domain] = task;
                }
                else
                {
                    task = (XMLSTask)item;
                }
            }

            //入队与启动线程在同一把锁下，与线程的取址或退出互斥
            lock (task.lockObj)
            {
                task.TaskQueue.Enqueue(url);
                // Starts threads until the count reaches MaxThreads; with MaxThreads 3 and one
                // running thread, two more start, and at the limit a running thread picks the URL
                // up.
                while (task.CurrentTask < XMLSGlobal.MaxThreads)
                {
                    task.CurrentTask++;
                    Thread thread = new Thread(DoWork);
                    // STA is needed because COM components such as the browser control require a
                    // single-threaded apartment.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start(task);
                }
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public static void Stop(string domain)
        {
            lock (TaskDomain)
            {
                object item = TaskDomain[domain];
                if (item != null)
                {
                    XMLSTask task = (XMLSTask)item;
                    // Running threads finish their current URL and exit, and the Complete timer is
                    // still scheduled when the last one leaves.
                    task.TaskQueue.Clear();
                }
            }
        }

        /// <summary>
        /// 定义指向执行方式的委托
        /// </summary>
        public delegate void XMLSOnRun(string url);

        //执行下载的委托
        public static XMLSOnRun OnRun = new XMLSOnRun(OnRunTask);

        /// <summary>
        /// 执行任务
        /// </summary>
        public static void DoWork(object obj)
        {
            XMLSTask task = obj as XMLSTask;           
            if (OnRun == null) return;
            for (; ; )
            {
                string url;
                lock (task.lockObj)
                {                  
                    // Dequeue and decrement share the lock with Add's enqueue, so a URL added
                    // while the last thread is exiting is either taken by it or makes Add start a
                    // new thread.
                    if (task.TaskQueue.Count > 0)
                    {
                        url = task.TaskQueue.Dequeue().ToString();                     
                    }
                    else
                    {
                        url = null;
                        task.CurrentTask--;

                        // Only the thread that brings the count to zero schedules the completion
                        // timer; with Complete null the domain entry stays in TaskDomain.
                        if (task.CurrentTask == 0 && task.Complete != null)
                        {
                            TimerComplete(task.Domain,task.Complete,task.Interval);
                        }
                    }
                }

                if(url == null) break;

                if (XMLSGlobal.AppCommand != null)
                    XMLSGlobal.AppCommand((int)XMLSCoreCommand.AddTask, 0, url, "");//触发事件

                // OnRun runs outside the lock so other threads can dequeue meanwhile.
                OnRun(url);
            }
        }

        public static void AddTimer(string domain,string url, double interval)
        {
            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand((int)XMLSCoreCommand.AddTask, 1, url, "");//触发事件
 
            // EndTask false means this timer runs its URL once without removing the domain entry.
            TaskTimer t = new TaskTimer();
            t.Url = url;
            t.Domain = domain;
            t.EndTask = false;
            t.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            // AutoReset false makes the timer fire only once.
            t.AutoReset = false;
            t.Interval = interval;
            t.Start();
        }

        private static void TimerComplete(string domain, string url, double interval)
        {
            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand((int)XMLSCoreCommand.AddTask, 1, url, "");//触发事件

            TaskTimer t = new TaskTimer();
            t.Url = url;
            t.Domain = domain;
            t.EndTask = true;
            t.Elapsed += new System.Timers.ElapsedEventHandler(timer_Elapsed);
            t.AutoReset = false;
            t.Interval = interval;
            t.Start();
        }

        static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            TaskTimer timer = (TaskTimer)sender;
            // End timers remove the domain first, so a later Add creates a fresh task; timer
            // callbacks run on a thread-pool thread, not an STA worker.
            if (timer.EndTask)
            {
                lock (TaskDomain)
                {
                    TaskDomain.Remove(timer.Domain);
                }
            }
            if (OnRun != null)
                OnRun(timer.Url);
        }

        /// <summary>
        /// 运行下载通知WEB端的方式
        /// </summary>
        public static void OnRunTask(string url)
        {
            //定义控制环境类
            try
            {
                XMLSEnviron app = new XMLSEnviron(new XMLSUrl(url), XMLSMode.Download);

                //定义脚本
                XMLSScript script = new XMLSScriptExtend();

                // The script is parsed and executed only when Load succeeds; output collected in
                // Buffer is still reported either way.
                if (app.Load(script))
                {
                    //定义执行类
                    XMLSShell shell = new XMLSShell(script, app);

                    shell.Parse();
                }

                if (app.Buffer.Length > 0)
                {
                    if (XMLSGlobal.AppCommand != null)
                        XMLSGlobal.AppCommand(1, url, app.Buffer.ToString());
                }
            }
            catch(Exception ex)
            {
                // On any exception, its message is sent through command 1 in place of the buffer.
                if (XMLSGlobal.AppCommand != null)
                    XMLSGlobal.AppCommand(1, url, ex.Message);
            }

            if (XMLSGlobal.AppCommand != null)
                XMLSGlobal.AppCommand((int)XMLSCoreCommand.RemoveTask, url);
        }

        /// <summary>
        /// 获取或设置各种域名对应的下载任务
        /// </summary>
        public static Hashtable TaskDomain = Hashtable.Synchronized(new Hashtable());
    }

    /// <summary>
    /// 自定义任务定时器(增加了两个属性：url,domain)
    /// </summary>
    public class TaskTimer : System.Timers.Timer
    {
        /// <summary>
        /// Url, Domain and EndTask carry the timer's state to timer_Elapsed, which reads them
        /// through the sender.
        /// </summary>
        public string Url
        {
            get;
            set;
        }
        public string Domain
        {
            get;
            set;
        }
        public bool EndTask
        {
            get;
            set;
        }
    }
}
