/*
 * Checks the order in which Chain<Context> runs its parts, using test doubles. Each Step appends
 * its name to the context's log and then runs an optional body, and the context logs the finalize
 * brackets, so each test reads the exact call order from one list. The tests cover the normal
 * order, a check that sets Terminated, and a handler that either terminates or throws.
 */
using System;
using System.Collections.Generic;
using AGATHA.Pipeline;
using Xunit;

namespace AGATHA.Tests.Pipeline
{
    public class ChainTests
    {
        private class Context : IContext
        {
            public readonly List<string> Log = new List<string>();
            /// <summary>
            /// A step body sets this to stop the chain, and the tests assert which parts are then
            /// skipped.
            /// </summary>
            public bool Terminated { get; set; }
            public void StartFinalize() { Log.Add("start-finalize"); }
            public void EndFinalize() { Log.Add("end-finalize"); }
        }

        private class Step : IPipelineAction<Context>
        {
            private readonly Action<Context> _body;
            public Step(string name, Action<Context> body) { Name = name; _body = body; }
            public string Name { get; }
            /// <summary>
            /// The name is logged before the body runs, so a step that terminates or throws still
            /// appears in the log.
            /// </summary>
            public void Execute(Context context) { context.Log.Add(Name); _body?.Invoke(context); }
        }

        private class Handler : RequestHandler<Context>
        {
            public Handler(IPipelineAction<Context> action) : base(action) { }
            public override void HandleRequest(Context context) { Action.Execute(context); }
        }

        private static Handler H(string name, Action<Context> body = null) => new Handler(new Step(name, body));

        [Fact]
        public void Actions_run_in_order_and_the_finalizer_runs_after_them()
        {
            var chain = new Chain<Context>();
            chain.AddFinalizer(H("final"));
            chain.AddHandler(H("a"));
            chain.AddHandler(H("b"));
            chain.AddCheck(H("check"));
            var ctx = new Context();

            chain.Execute(ctx);

            // The check runs first even though it was added last. StartFinalize and EndFinalize
            // bracket the finalizer, which runs after the handlers, and the handlers keep the
            // order they were added in.
            Assert.Equal(new[] { "check", "a", "b", "start-finalize", "final", "end-finalize" }, ctx.Log);
        }

        [Fact]
        public void A_failing_check_stops_the_chain_before_any_handler_or_finalizer()
        {
            var chain = new Chain<Context>();
            chain.AddCheck(H("check", c => c.Terminated = true));
            chain.AddHandler(H("a"));
            chain.AddFinalizer(H("final"));
            var ctx = new Context();

            chain.Execute(ctx);

            // A check that sets Terminated skips the finalizer as well, unlike a handler that
            // terminates.
            Assert.Equal(new[] { "check" }, ctx.Log);
        }

        [Fact]
        public void A_terminating_or_throwing_handler_skips_the_rest_but_the_finalizer_still_runs()
        {
            var chain = new Chain<Context>();
            chain.AddHandler(H("a", c => c.Terminated = true));
            chain.AddHandler(H("b"));
            chain.AddFinalizer(H("final"));
            var ctx = new Context();
            chain.Execute(ctx);
            Assert.Equal(new[] { "a", "start-finalize", "final", "end-finalize" }, ctx.Log);

            var failing = new Chain<Context>();
            failing.AddHandler(H("a", c => throw new InvalidOperationException("boom")));
            failing.AddHandler(H("b"));
            failing.AddFinalizer(H("final"));
            var ctx2 = new Context();
            var ex = Assert.Throws<InvalidOperationException>(() => failing.Execute(ctx2));
            Assert.Equal("boom", ex.Message);
            // The exception reached the caller, but "b" was skipped and the finalizer still ran
            // with both of its brackets.
            Assert.Equal(new[] { "a", "start-finalize", "final", "end-finalize" }, ctx2.Log);
        }
    }
}
