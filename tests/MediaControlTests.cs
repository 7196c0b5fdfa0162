/*
 * Checks MediaControl pieces that run without the Media Center shell. These are the timeline
 * Slider's clamping, offset and text parsing, and add-in launch setting a logger. They also cover
 * the LinFu helpers that reach members by reflection, bind delegates to events, score fuzzy
 * matches and fill curried arguments, along with binary serialization of message event data and
 * RemoteOperation's user list. Small nested classes give the reflection tests private, static,
 * inherited and overloaded members to find, and an Operation subclass with empty overrides makes
 * RemoteOperation constructible. Each test builds its own objects, except the static
 * MCMLAddin.logger, which the launch test clears first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using LinFu.Common;
using LinFu.Delegates;
using LinFu.Reflection;
using MediaControl;
using Microsoft.MediaCenter;
using Microsoft.MediaCenter.Hosting;
using Xunit;

namespace MediaControlTests
{
    /// <summary>
    /// MediaControl's own rules that need no shell: the timeline slider, the LinFu reflection
    /// helpers, messenger data crossing remoting, and RemoteOperation's user list.
    /// </summary>
    public class MediaControlTests
    {
        #region Slider

        [Fact]
        public void Slider_ClampsToRangeUnlessOverride()
        {
            Slider slider = new Slider();
            // The default range is -10000 to 10000: 20000 clamps to 10000, and removing 30000 then
            // gives -20000, clamped to -10000.
            slider.Value = 20000;
            Assert.Equal(10000, slider.Value);
            slider.removeStep(30000);
            Assert.Equal(-10000, slider.Value);

            // With Override on, -10000 + 40000 = 30000 is kept beyond Max, and the offset keeps
            // growing past the track to 400.
            slider.Override = true;
            slider.addStep(40000);
            Assert.Equal(30000, slider.Value);
            Assert.Equal(400, slider.Offset);
        }

        [Fact]
        public void Slider_OffsetAndZeroPositionScaleToWidth()
        {
            Slider slider = new Slider();
            Assert.Equal(240, slider.Offset);
            Assert.Equal(200, slider.ZeroPosition);

            slider.Min = 0;
            slider.Max = 100;
            slider.SliderWidth = 50;
            // Offset scales the value to the width: 30 of a 0–100 range on 50 pixels is 30 / 100 *
            // 50 = 15, and with Min at 0 the zero mark sits at the left edge.
            slider.Value = 30;
            Assert.Equal(15, slider.Offset);
            Assert.Equal(0, slider.ZeroPosition);
        }

        [Fact]
        public void Slider_ValueStrNegatesLeadingZeroDigitsAndKeepsValueOnBadInput()
        {
            Slider slider = new Slider();
            // A leading zero digit is read as a minus sign, so "05" becomes -5.
            slider.ValueStr = "05";
            Assert.Equal(-5, slider.Value);
            // The text is formatted with the current culture so its decimal separator matches what
            // the parser expects.
            slider.ValueStr = (0.5).ToString();
            Assert.Equal(0.5, slider.Value);
            slider.ValueStr = "7";
            Assert.Equal(7, slider.Value);
            // Unparseable text leaves Value at 7, and ValueStr reports that value back.
            slider.ValueStr = "x";
            Assert.Equal("7", slider.ValueStr);
        }

        #endregion

        #region MCMLAddin

        [Fact]
        public void MCMLAddin_LaunchFromExtenderLeavesBeforeLoggerIsSet()
        {
            // logger is static and shared across tests, so it is cleared first; only then does the
            // NotNull check show that Launch set it.
            MCMLAddin.logger = null;
            MediaCenterEnvironment extender = new MediaCenterEnvironment();
            // The environment reports no console capability, the extender case the test name
            // refers to.
            extender.Capabilities["console"] = false;
            new MCMLAddin().Launch(new AddInHost(extender, new ArrayList { "Default", "MediaControl.log", 0, true }));
            Assert.NotNull(MCMLAddin.logger);
        }

        #endregion

        #region LinFu

        /// <summary>
        /// Shape supplies an inherited private field and overloads that DynamicObject must reach
        /// through a Circle, one of them private.
        /// </summary>
        class Shape
        {
            private string baseSecret = "base";
            public string Describe(object o) { return "object"; }
            public string Describe(string s) { return "string " + s; }
            private string Describe(int i, int j) { return "ints " + (i + j); }
        }

        /// <summary>
        /// Circle adds a private field, a private static property, a private setter and two events,
        /// one returning int; Move and DoScale raise them with no null check.
        /// </summary>
        class Circle : Shape
        {
            private int radius = 2;
            private static string Kind { get { return "circle"; } }
            public int Radius { get { return radius; } private set { radius = value; } }
            public event EventHandler Moved;
            public event Func<int, int> Scale;
            public void Move(EventArgs e) { Moved(this, e); }
            public int DoScale(int i) { return Scale(i); }
        }

        [Fact]
        public void DynamicObject_ReadsAndWritesNonPublicPropertiesAndFields()
        {
            Circle circle = new Circle();
            DynamicObject dyn = new DynamicObject(circle);

            // The write goes through the private setter of Radius.
            dyn.Properties["Radius"] = 5;
            Assert.Equal(5, circle.Radius);
            // The lower-case name reaches the field itself, and reading Radius back shows it is
            // the same storage.
            dyn.Properties["radius"] = 7;
            Assert.Equal(7, dyn.Properties["Radius"]);
            Assert.Equal("circle", dyn.Properties["Kind"]);
            // Private fields declared on the base class are found too.
            Assert.Equal("base", dyn.Properties["baseSecret"]);
            Assert.Throws<MissingMemberException>(() => dyn.Properties["Nothing"]);
        }

        [Fact]
        public void DynamicObject_MethodsPicksTheBestMatchingOverload()
        {
            DynamicObject dyn = new DynamicObject(new Circle());

            // A string argument picks the string overload, 1.5 has no double overload and falls to
            // object, and two ints reach the private overload: 2 + 3 = 5.
            Assert.Equal("string a", dyn.Methods["Describe"]("a"));
            Assert.Equal("object", dyn.Methods["Describe"](1.5));
            Assert.Equal("ints 5", dyn.Methods["Describe"](2, 3));
            Assert.Throws<MissingMethodException>(() => dyn.Methods["Nothing"]());
        }

        [Fact]
        public void EventBinder_HandlerGetsTheEventArgumentsAndReturnsThroughTheDelegate()
        {
            Circle circle = new Circle();
            object[] received = null;
            EventArgs e = new EventArgs();
            // BindToEvent returns the delegate it attached, kept so the same one can be unbound;
            // the lambda receives the event's arguments as an array.
            MulticastDelegate handler = EventBinder.BindToEvent("Moved", circle, args => received = args);
            // For an event with a return type, the lambda's result goes back to the raiser, so
            // DoScale(4) gives 4 * 3 = 12.
            EventBinder.BindToEvent("Scale", circle, args => (int)args[0] * 3);

            circle.Move(e);
            Assert.Same(circle, received[0]);
            Assert.Same(e, received[1]);
            Assert.Equal(12, circle.DoScale(4));

            EventBinder.UnbindFromEvent("Moved", circle, handler);
            // With its only handler gone Moved is null, and Move's direct call throws.
            Assert.Throws<NullReferenceException>(() => circle.Move(e));
        }

        [Fact]
        public void FuzzyItem_ConfidenceIsTheShareOfMatchingTests()
        {
            FuzzyItem<int> item = new FuzzyItem<int>(4);
            // With no tests run yet, confidence is 0 rather than a division by zero.
            Assert.Equal(0, item.Confidence);
            // 4 > 2 and 4 > 3 pass and 4 > 5 fails; the null test is not counted, so confidence is
            // 2 of 3, not 2 of 4.
            item.Test(i => i > 2);
            item.Test(i => i > 3);
            item.Test(i => i > 5);
            item.Test(null);
            Assert.Equal(2.0 / 3.0, item.Confidence, 6);

            item.Reset();
            Assert.Equal(0, item.Confidence);
        }

        /// <summary>
        /// A deferred argument whose value is produced only when the call is made.
        /// </summary>
        class Later : IDeferredArgument
        {
            public object Evaluate() { return 100; }
        }

        [Fact]
        public void DefaultInvoker_FillsOpenCurriedSlotsFromCallArguments()
        {
            Func<int, int, int, int> subtract = (a, b, c) => a - b - c;
            DefaultInvoker invoker = new DefaultInvoker();

            // The curried list is (open slot, 5). The first call argument fills the open slot and
            // evaluates to 100, 5 stays as b, and the next call argument 1 becomes c. The result
            // is 100 - 5 - 1 = 94, and 99 goes unused.
            object result = invoker.Invoke(subtract.Target, subtract.Method,
                new object[] { Args.Lambda, 5 }, new object[] { new Later(), 1, 99 });
            Assert.Equal(94, result);
        }

        #endregion

        #region Messenger data and user list

        [Fact]
        public void EventArgsMessageReceived_RoundTripsThroughBinaryFormatter()
        {
            MessengerData data = new MessengerData();
            data.User.Email = "joe@example.com";
            data.User.FriendlyName = "Joe";
            data.TextMessage = "hello";

            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, new EventArgsMessageReceived(data));
            // The stream is rewound so deserialization starts at the first byte written.
            stream.Position = 0;
            EventArgsMessageReceived copy = (EventArgsMessageReceived)formatter.Deserialize(stream);

            Assert.Equal("hello", copy.MessengerData.TextMessage);
            Assert.Equal("joe@example.com", copy.MessengerData.User.Email);
            Assert.Equal("Joe", copy.MessengerData.User.FriendlyName);
            // Members never set come back at their defaults: Status is Unknown and UniqueId is
            // null.
            Assert.Equal(UserStatus.Unknown, copy.MessengerData.User.Status);
            Assert.Null(copy.MessengerData.User.UniqueId);
        }

        /// <summary>
        /// Empty overrides of the callbacks make RemoteOperation instantiable so its user list can
        /// be tested alone.
        /// </summary>
        class Operation : RemoteOperation
        {
            public override void MessengerIncomingMessage(MessengerData messengerData) { }
            public override void MessengerOutgoingMessage(MessengerData messengerData) { }
            public override void MessengerClientStatusChanged(MessengerData messengerData) { }
            public override void RemoteButtonPressed(int button) { }
            public override void MediaChanged(string mediaName, int mediaTime, bool isBookmarkLoaded) { }
            public override void TVStarted(string mediaName, int mediaTime) { }
            public override void VideoStarted(string mediaName, int mediaTime, bool isBookmarkLoaded) { }
            public override void DVDStarted(string mediaName, int mediaTime) { }
            public override void VideoStopping(string mediaName, int mediaTime) { }
            public override void InfoMenu(bool opened) { }
            public override void MediaCenterLocationChanged(string message) { }
        }

        [Fact]
        public void RemoteOperation_UserListIgnoresDuplicatesAndRemoves()
        {
            Operation operation = new Operation();
            operation.AddUser("a@x");
            // A repeated add is ignored and removing an unknown user does nothing, which leaves
            // only a@x.
            operation.AddUser("a@x");
            operation.AddUser("b@x");
            operation.RemoveUser("b@x");
            operation.RemoveUser("c@x");

            Assert.Equal(new List<string> { "a@x" }, operation.UsersList);
            Assert.True(operation.isUser("a@x"));
            Assert.False(operation.isUser("b@x"));
        }

        #endregion
    }
}
