/*
 * Checks DelegateCommand: Execute hands its parameter, or null when given none, to the action.
 * CanExecute is true without a predicate and otherwise returns the predicate's answer.
 * RaiseCanExecuteChanged fires the event with the command itself as sender.
 */
using Calvivan.Wpf.Core.Commands;
using System.Collections.Generic;
using Xunit;

namespace Calvivan.Wpf.Core.Tests
{
    public class DelegateCommandTests
    {
        [Fact]
        public void Execute_HandsTheParameterOrNullToTheAction()
        {
            var received = new List<object>();
            // received.Add is the action, so the list records each parameter in call order.
            var command = new DelegateCommand(received.Add);

            command.Execute("save");
            command.Execute();

            Assert.Equal(new object[] { "save", null }, received);
        }

        [Fact]
        public void CanExecute_IsTrueWithoutPredicate_OtherwiseThePredicatesAnswerForTheParameter()
        {
            var command = new DelegateCommand(_ => { }, parameter => parameter is "yes");

            Assert.True(new DelegateCommand(_ => { }).CanExecute("anything"));
            Assert.True(command.CanExecute("yes"));
            Assert.False(command.CanExecute("no"));
            // Without a parameter the predicate answers false here, as it would for null.
            Assert.False(command.CanExecute());
        }

        [Fact]
        public void RaiseCanExecuteChanged_RaisesTheEventWithTheCommandAsSender()
        {
            var command = new DelegateCommand(_ => { });
            object sender = null;
            command.CanExecuteChanged += (s, e) => sender = s;

            command.RaiseCanExecuteChanged();

            Assert.Same(command, sender);
        }
    }
}
