/*
 * Unit checks for library pieces that need no broker, socket or database: routing on a message
 * context switch, the event listener, credential encryption, device comparison, the valid
 * timestamp range, settings and particle-count formatting. Each test builds its own bus or
 * objects. The bus tests register a RecordingPackage at an address and read its payloads back to
 * see what was delivered.
 */
using System;
using System.Collections.Generic;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.Factories;
using Lorrator.Library.Helpers;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.Library.MessageBus;
using Lorrator.Library.MQTT;
using Lorrator.LPAUI.Helpers;
using Lorrator.LPAUI.Models.DatabaseEntities;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using Xunit;

namespace Lorrator.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ContextSwitchDeliversToTheRegisteredAddressOnly()
        {
            // Nothing is registered at StatusAddress, so the assertion below expects that message
            // to reach no package, the database recorder included, and the routing call must not
            // throw.
            var bus = new MessageContextSwitch(new MessageBusRouter());
            var database = new RecordingPackage();
            bus.Add(DatabaseAddress.Identifier, database);

            bus.RouteMessage(new GenericMessage { Destination = new DatabaseAddress(), Payload = "stored" });
            bus.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = "nobody" });

            Assert.Equal(new object[] { "stored" }, database.All<object>());
        }

        [Fact]
        public void EventListenerRoutesEventsToTheEventAddress()
        {
            var bus = new MessageContextSwitch(new MessageBusRouter());
            var events = new RecordingPackage();
            bus.Add(EvtAddress.Identifier, events);

            // The listener from the factory is bound to this bus. The test expects ProcessError to
            // route the message, with its text kept, to whatever is registered at the event
            // address.
            EventFactory.Listener(bus).ProcessError(new EventErrorMessage { Text = "boom" });

            Assert.Equal("boom", Assert.Single(events.All<EventErrorMessage>()).Text);
        }

        [Fact]
        public void ConfigurationCredentialsSurviveEncryption()
        {
            var info = new MQTTConnectionInformation { User = "user", Password = "secret", EncryptFilename = "MQTTConfiguration.xml" };
            // Encryption takes effect only when EncryptFilename is set. Here Encrypted becomes
            // true and Password no longer reads as the plain value, while the object without a
            // file name below stays unencrypted. Decrypt with the same key restores both fields.
            ConfigurationSafeHelper.Encrypt(info, "flip");
            Assert.True(info.Encrypted);
            Assert.NotEqual("secret", info.Password);

            ConfigurationUnsafeHelper.Decrypt(info, "flip");
            Assert.Equal("user", info.User);
            Assert.Equal("secret", info.Password);

            var plain = new MQTTConnectionInformation { User = "user", Password = "secret" };
            ConfigurationSafeHelper.Encrypt(plain, "flip");
            Assert.False(plain.Encrypted);
        }

        [Fact]
        public void DeviceCompareSeesAnAddressChange()
        {
            // Traced outcomes: first against moved keeps DeviceID, protocol and hardware address
            // but changes Address, giving Changed. first against same match on Address, and same
            // has no hardware address, giving Same. same against other differ on Address and
            // neither has a hardware address, giving Different.
            var first = new MODBusConnectRequest { Address = "127.0.0.1", DeviceID = 204, Protocol = DeviceProtocol.ProtocolType.MODBus, HardwareAddress = "00:11:22:33:44:55" };
            var moved = new MODBusConnectRequest { Address = "127.0.0.2", DeviceID = 204, Protocol = DeviceProtocol.ProtocolType.MODBus, HardwareAddress = "00:11:22:33:44:55" };
            var same = new MODBusConnectRequest { Address = "127.0.0.1", DeviceID = 204, Protocol = DeviceProtocol.ProtocolType.MODBus };
            var other = new MODBusConnectRequest { Address = "127.0.0.2", DeviceID = 204, Protocol = DeviceProtocol.ProtocolType.MODBus };

            Assert.Equal(DeviceHelper.CompareResult.Changed, DeviceHelper.Compare(first, moved));
            Assert.Equal(DeviceHelper.CompareResult.Same, DeviceHelper.Compare(first, same));
            Assert.Equal(DeviceHelper.CompareResult.Different, DeviceHelper.Compare(same, other));
        }

        [Fact]
        public void TimestampsUpTo2011AreInvalid()
        {
            // The battery-failure marker and a value at the start of the cutoff year are rejected.
            // A later time passes the check and converts back to the identical UTC DateTime, so
            // the uint form round-trips.
            Assert.False(TimestampHelper.IsValidTimestamp(TimestampHelper.BatteryFailureValue));
            Assert.False(TimestampHelper.IsValidTimestamp(TimestampHelper.Convert(new DateTime(2011, 1, 1, 0, 0, 0, DateTimeKind.Utc))));
            uint now = TimestampHelper.Convert(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc));
            Assert.True(TimestampHelper.IsValidTimestamp(now));
            Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), TimestampHelper.Convert(now));
        }

        [Fact]
        public void SettingsSetBeforeTheFirstReadAreKept()
        {
            // Values written to a new AppSettings before anything is read from it must be what the
            // getters return. UpLoadPort is a nullable ushort, hence the cast in the assertion.
            var settings = new AppSettings();
            settings.NetworkDiscoveryPort = 50105;
            settings.UpLoadPort = 50110;
            settings.UpLoadPath = "/tmp/upload";

            Assert.Equal(50105, settings.NetworkDiscoveryPort);
            Assert.Equal((ushort?)50110, settings.UpLoadPort);
            Assert.Equal("/tmp/upload", settings.UpLoadPath);
        }

        [Fact]
        public void IsoCodesTakeTheFourMicronClassFromTheFirstCount()
        {
            // Worked example: ISO4 gives a single class taken from the first count, so 2000 gives
            // 11. ISO4406_1999 joins the classes of the first three counts with slashes, so 2000,
            // 250 and 16 give 11/8/4. The zero counts after them do not appear.
            uint[] counts = { 2000, 250, 16, 0, 0, 0, 0, 0 };

            Assert.Equal("11", ResultHelper.Format(ResultHelper.ResultFormat.ISO4, new CountInfo { Values = counts }));
            Assert.Equal("11/8/4", ResultHelper.Format(ResultHelper.ResultFormat.ISO4406_1999, new CountInfo { Values = counts }));
        }
    }
}
