/*
 * Tests the message hub that Log publishes to, RelayCommand's link between its rule and its
 * action, and property-change notification on DownloadInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Renranex.Lib;
using Xunit;

namespace Renranex.Tests
{
    public class HubAndCommandTests
    {
        [Fact]
        public void LogPublishesEachMessageForTheLogTab()
        {
            var logs = new List<ILog>();
            // HubF.cache gives the observable for a message type. The using disposes the
            // subscription when the test ends.
            using var listener = HubF.cache.Invoke(typeof(ILog)).Subscribe(m => logs.Add((ILog)m));

            Log.error(new InvalidOperationException("disk full"));
            Log.warn("slow host");

            // Messages arrive in the order they were logged, each with its type.
            Assert.Equal(new[] { LogType.Error, LogType.Warn }, logs.ConvertAll(l => l.Type));
            // Contains is used because an error's message can hold more than the exception's text.
            Assert.Contains("disk full", logs[0].Message);
            Assert.Equal("slow host", logs[1].Message);
        }

        [Fact]
        public void CommandAsksItsRuleRunsItsActionAndTellsOfChanges()
        {
            object ran = null;
            var enabled = false;
            // The rule comes first and the action second; each receives the command argument.
            ICommand command = new RelayCommand(arg => enabled, arg => ran = arg);
            var changes = 0;
            command.CanExecuteChanged += (s, e) => changes++;

            var before = command.CanExecute(null);
            enabled = true;
            ((RelayCommand)command).RaiseCanExecuteChanged();
            command.Execute("go");

            Assert.False(before);
            Assert.True(command.CanExecute(null));
            Assert.Equal(1, changes);
            Assert.Equal("go", ran);
        }

        [Fact]
        public void SettingAPropertyNotifiesUnderItsName()
        {
            var info = new DownloadInfo("http://files.local/a.bin");
            var changed = new List<string>();
            info.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            info.TargetFile = "/tmp/a.bin";
            // Setting the same value a second time raises no second event.
            info.TargetFile = "/tmp/a.bin";

            Assert.Equal(new[] { "TargetFile" }, changed);
        }
    }
}
