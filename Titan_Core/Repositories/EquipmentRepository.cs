/*
 * Stores and maintains network-connected meter records in the database and talks to the devices
 * themselves through TitanDiscoveryHelper commands. Records are created when a device is paired,
 * given a placeholder sequence position, then numbered and reordered when they are configured.
 * Each record gets a companion EquipmentUpdatedData row, which the listing queries inner-join on
 * and which polling compares against the last configuration time. Discovery scans the network,
 * refreshes placeholder SKU values, flags devices whose reported server settings differ from this
 * server, and merges the scan with unconfigured records that did not answer. SKU text comes either
 * from a device-info command or from the latest stored JSON payload, falling back to "Titan" when
 * neither gives a value.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Titan_Core.Data;
using Titan_Core.Helpers;
using Titan_Core.Interfaces;
using Titan_Core.Models.Dto;
using Titan_Core.Models.Enums;
using Titan_Core.Models.Master;
using Titan_Core.Models.Property;
using Titan_Core.TitanSKU;
using static Titan_Core.Repositories.TitanDiscoveryHelper;

namespace Titan_Core.Repositories
{
    /// <summary>
    /// Every public method works through the one injected context, so entities loaded or changed by
    /// one private helper stay tracked and are written by the next SaveChangesAsync in the same
    /// call chain.
    /// </summary>
    public class EquipmentRepository : IEquipmentRepository
    {
        private readonly ApplicationDbContext _context;

        public EquipmentRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        private async Task<EquipmentMaster?> GetEquipmentById(int equipmentId)
        {
            return await _context.EquipmentMaster
                .FirstOrDefaultAsync(x => x.EquipmentId == equipmentId);
        }

        private async Task<EquipmentMaster?> GetEquipmentByHWIDAsync(string hwid)
        {
            return await _context.EquipmentMaster
                .FirstOrDefaultAsync(x => x.HWID == hwid);
        }

        /// <summary>
        /// Only configured rows count, and the nullable cast makes MaxAsync yield null on no rows,
        /// which becomes 0; with configured sequences 1..5 the result is 5.
        /// </summary>
        private async Task<int> GetLastSequenceNumber()
        {
            return await _context.EquipmentMaster
                .Where(x => x.IsConfigured)
                .MaxAsync(x => (int?)x.SequenceNo) ?? 0;
        }

        /// <summary>
        /// Proposes the next free position, one past the highest configured sequence; with no
        /// configured rows this gives 1.
        /// </summary>
        private async Task<int> GetNewSequenceNumber()
        {
            return await GetLastSequenceNumber() + 1;
        }

        private async Task<EquipmentMaster?> Add(EquipmentDto _equipment)
        {
            // SequenceNo starts at int.MaxValue as a placeholder so the record sorts after every
            // numbered item until GetEquipmentByHWIDForConfiguration and Update give it a real
            // position.
            var equipment = new EquipmentMaster
            {
                DeviceSKU = _equipment.DeviceSKU,
                HWID = _equipment.HWID,
                Name = _equipment.Name,
                Description = _equipment.Description,
                Status = _equipment.Status,
                SequenceNo = int.MaxValue,
                IsConfigured = _equipment.IsConfigured,
                ConfiguredIpAddress = _equipment.ConfiguredIpAddress,
                ConfiguredPort = _equipment.ConfiguredPort,
                LastConfigUpdateDate = _equipment.LastConfigUpdateDate,
                CreatedDate = DateTime.Now
            };

            _context.EquipmentMaster.Add(equipment);
            // Saved before the companion row is built so that equipment.EquipmentId holds the
            // stored key the companion row refers to.
            await _context.SaveChangesAsync();

            // The companion row starts with null data and minimum dates, so HasEquipmentSentData
            // sees no data newer than the configuration until a real entry overwrites it, and
            // GetEquipmentDetailedData reports the device as Off.
            var equipmentUpdatedData = new EquipmentUpdatedData()
            {
                EquipmentId = equipment.EquipmentId,
                UpdatedData = null,
                LastUpdateTime = DateTime.MinValue,
                EntryDate = DateTime.MinValue
            };

            _context.EquipmentUpdatedData.Add(equipmentUpdatedData);
            await _context.SaveChangesAsync();

            return equipment;
        }

        private async Task<EquipmentMaster?> Update(EquipmentDto _equipment)
        {
            // Returns null for an unknown id, which AddUpdateEquipment passes straight back to its
            // caller.
            var equipment = await GetEquipmentById(_equipment.EquipmentId);
            if (equipment == null) return null;

            // The old position is kept so UpdateEquipmentSequence can tell whether the item moved
            // down or up the list.
            var prevSequenceNo = equipment.SequenceNo;
            // Read before IsConfigured is changed, so an item being configured for the first time
            // is not yet counted in this maximum.
            var lastSequenceNo = await GetLastSequenceNumber();

            // A "Titan" or empty SKU is treated as not yet known and is re-derived from the stored
            // JSON payload, which itself falls back to "Titan".
            if (equipment.DeviceSKU == "Titan" || string.IsNullOrEmpty(equipment.DeviceSKU))
            {
                equipment.DeviceSKU = await GetEquipmentSKUDescriptionByLatestData(equipment.EquipmentId);
            }

            equipment.Name = _equipment.Name;
            equipment.Description = _equipment.Description;
            equipment.IsConfigured = _equipment.IsConfigured;
            equipment.Status = _equipment.Status;
            // Clamps the requested position to at most one past the current end; with the highest
            // configured sequence at 5, a request for 9 becomes 6, while a request for 3 stays 3.
            equipment.SequenceNo = _equipment.SequenceNo > lastSequenceNo + 1 ? lastSequenceNo + 1 : _equipment.SequenceNo;
            equipment.ConfiguredIpAddress = _equipment.ConfiguredIpAddress;
            equipment.ConfiguredPort = _equipment.ConfiguredPort;
            equipment.LastConfigUpdateDate = _equipment.LastConfigUpdateDate;
            equipment.UpdatedDate = DateTime.Now;

            await _context.SaveChangesAsync();
            // Runs after the save so the renumbering query sees the new position and the fresh
            // UpdatedDate it uses to break ties.
            await UpdateEquipmentSequence(prevSequenceNo, equipment.SequenceNo);

            return equipment;
        }

        private async Task<ResponseStatusDto> Delete(int equipmentId)
        {
            var equipment = await GetEquipmentById(equipmentId);
            if (equipment == null)
            {
                return new ResponseStatusDto()
                {
                    ResponseStatus = false,
                    Message = "Equipment not found."
                };
            }

            // Because HWID lookups match exactly, the prefixed row no longer answers to the
            // device's real HWID, so a rescanned device is treated as unknown; deleting the same
            // row again adds a second prefix.
            equipment.HWID = "DELETED_" + equipment.HWID; // Mark as deleted by prefixing HWID
            equipment.UpdatedDate = DateTime.Now;
            equipment.IsDeleted = true;

            await _context.SaveChangesAsync();

            return new ResponseStatusDto()
            {
                ResponseStatus = true,
                Message = "Equipment deleted successfully."
            };
        }

        /// <summary>
        /// Renumbers all configured items as 1..n after one item moved, writing only the rows whose
        /// number actually changes, and always returns true.
        /// </summary>
        private async Task<bool> UpdateEquipmentSequence(int prevSequenceNo, int newSequenceNo)
        {
            if (prevSequenceNo == newSequenceNo) return true; // No change in sequence, nothing to update

            // The query is only composed here; it runs in whichever branch below calls
            // ToListAsync, and equal sequences fall through with an empty list.
            var allConfiguredEquipments = _context.EquipmentMaster.Where(x => x.IsConfigured == true).AsQueryable();

            List<EquipmentMaster> equipmentList = new List<EquipmentMaster>();

            // Moving down, the moved item shares its new number with the item already there and
            // has the newest UpdatedDate; ascending date puts it after that item. Example: items
            // at 1,2,3,4, moving 2 to 4 gives 1,3,4(old),4(moved), renumbered to 1,2,3,4 with the
            // moved item last.
            if (prevSequenceNo < newSequenceNo)
            {
                equipmentList = await allConfiguredEquipments
                    .OrderBy(x => x.SequenceNo)
                    .ThenBy(x => x.UpdatedDate)
                    .ToListAsync();
            }
            else if (prevSequenceNo > newSequenceNo)
            {
                // Moving up, descending UpdatedDate puts the just-saved item before the one it
                // displaced. Example: moving 4 to 2 gives 1,2(moved),2(old),3, renumbered 1,2,3,4
                // so the old item at 2 shifts to 3.
                equipmentList = await allConfiguredEquipments
                  .OrderBy(x => x.SequenceNo)
                  .ThenByDescending(x => x.UpdatedDate)
                  .ToListAsync();
            }

            var equipmentsToUpdate = new List<EquipmentMaster>();
            for (var i = 0; i < equipmentList.Count; i++)
            {
                var equipment = equipmentList[i];
                // Positions are one-based and gapless, so any gap or placeholder such as
                // int.MaxValue among configured rows is closed up here.
                var newSeqNo = i + 1;
                if (equipment.SequenceNo != newSeqNo)
                {
                    equipment.SequenceNo = newSeqNo;
                    equipmentsToUpdate.Add(equipment);
                }
            }

            if (equipmentsToUpdate.Count > 0)
            {
                _context.EquipmentMaster.UpdateRange(equipmentsToUpdate);
                await _context.SaveChangesAsync();
            }

            return true;
        }

        /// <summary>
        /// The default excludeId of 0 checks every row; when renaming, pass the item's own id so
        /// its current name does not count as a clash.
        /// </summary>
        public async Task<bool> EquipmentNameExists(string name, int excludeId = 0)
        {
            return await _context.EquipmentMaster
                .AnyAsync(x => x.Name == name && x.EquipmentId != excludeId);
        }

        /// <summary>
        /// An id of 0 means a new record; any other id updates the existing one and yields null if
        /// that id is not found.
        /// </summary>
        public async Task<EquipmentMaster?> AddUpdateEquipment(EquipmentDto _equipment)
        {
            if (_equipment.EquipmentId == 0)
            {
                return await Add(_equipment);
            }
            else
            {
                return await Update(_equipment);
            }
        }

        public async Task<int> GetEquipmentIDByHWID(string hwid)
        {
            var equipment = await GetEquipmentByHWIDAsync(hwid);
            if (equipment == null)
            {
                return 0; // Return 0 if no equipment found with the given HWID
            }
            return equipment.EquipmentId;
        }

        public async Task<EquipmentDto?> GetEquipmentByHWIDForConfiguration(string hwid)
        {
            var equipment = await _context.EquipmentMaster
                .FirstOrDefaultAsync(x => x.HWID == hwid);

            if (equipment == null) return null;

            var equipmentDto = new EquipmentDto
            {
                DeviceSKU = equipment.DeviceSKU,
                EquipmentId = equipment.EquipmentId,
                HWID = equipment.HWID,
                Name = equipment.Name,
                Description = equipment.Description,
                SequenceNo = equipment.SequenceNo,
                Status = equipment.Status
            };

            // A placeholder position (int.MaxValue from Add, or 0) is replaced in the returned DTO
            // only with the next free position; nothing is saved here.
            if (equipment.SequenceNo == int.MaxValue || equipment.SequenceNo == 0)
            {
                equipmentDto.SequenceNo = await GetNewSequenceNumber();
            }

            return equipmentDto;
        }

        public async Task<PagedList<EquipmentDto>> GetConfiguredEquipments(string? searchPagination = null, int pageNumber = 1, int pageSize = 10)
        {
            // The inner join means a configured, connected item without an EquipmentUpdatedData
            // row is left out of this list.
            var items = _context.EquipmentMaster
                .Join(_context.EquipmentUpdatedData,
                      eq => eq.EquipmentId,
                      data => data.EquipmentId,
                      (eq, data) => new { eq, data })
                .Where(x => x.eq.IsConfigured == true &&
                            x.eq.Status == EquipmentStatus.EquipmentConnected)
                .OrderBy(x => x.eq.SequenceNo)
                .Select(x => new EquipmentDto
                {
                    EquipmentId = x.eq.EquipmentId,
                    DeviceSKU = x.eq.DeviceSKU,
                    HWID = x.eq.HWID,
                    Name = x.eq.Name,
                    Description = x.eq.Description,
                    SequenceNo = x.eq.SequenceNo,
                    Status = x.eq.Status,
                    LastUpdateDate = x.data.LastUpdateTime
                }).AsQueryable();

            // The search runs on the projected DTO but is still composed into the same query, so
            // filtering happens before paging; a null or empty term skips it.
            if (!string.IsNullOrEmpty(searchPagination))
            {
                items = items.Where(x => x.Name.Contains(searchPagination) ||
                                         x.HWID.Contains(searchPagination) ||
                                         x.Description.Contains(searchPagination));
            }

            // PagedList receives the unexecuted query together with the page number and page size.
            return await PagedList<EquipmentDto>.CreateAsync(items, pageNumber, pageSize);
        }

        public async Task<List<EquipmentDashboardCardDto>> GetEquipmentDashboardCards(string? searchTerm = null)
        {
            var items = _context.EquipmentMaster
                .Where(eq => eq.IsConfigured == true &&
                            eq.Status == EquipmentStatus.EquipmentConnected)
                .OrderBy(eq => eq.SequenceNo)
                .AsQueryable();

            if (!string.IsNullOrEmpty(searchTerm))
            {
                // Wrapping the term in % matches it anywhere within the name, HWID or description.
                items = items.Where(x => EF.Functions.Like(x.Name, $"%{searchTerm}%") ||
                                         EF.Functions.Like(x.HWID, $"%{searchTerm}%") ||
                                         EF.Functions.Like(x.Description, $"%{searchTerm}%"));
            }

            // The same settings object is handed to every card so each DTO can interpret its raw
            // UpdatedData payload with it.
            var settings = UtilitySettingHelper.GetUtilitySettings();

            var result = await items
                .Join(_context.EquipmentUpdatedData,
                      eq => eq.EquipmentId,
                      data => data.EquipmentId,
                      (eq, data) => new EquipmentDashboardCardDto(
                          eq.EquipmentId,
                          eq.DeviceSKU, eq.HWID, eq.Name, eq.Description, data.LastUpdateTime, data.UpdatedData, settings))
                .ToListAsync();

            return result;
        }

        /// <summary>
        /// Reads only the master table with no join, so connected configured items appear in
        /// sequence order whether or not they have a data row.
        /// </summary>
        public async Task<List<EquipmentDto>> GetEquipmentDropdown()
        {
            var equipments = await _context.EquipmentMaster
                .Where(eq => eq.IsConfigured == true &&
                            eq.Status == EquipmentStatus.EquipmentConnected)
                .OrderBy(eq => eq.SequenceNo)
                .Select(eq => new EquipmentDto
                {
                    EquipmentId = eq.EquipmentId,
                    HWID = eq.HWID,
                    Name = eq.Name,
                    Description = eq.Description,
                    Status = eq.Status
                })
                .ToListAsync();
            return equipments;
        }

        public async Task<List<EquipmentDto>> GetAutoDiscoveredEquipments()
        {
            var settings = UtilitySettingHelper.GetUtilitySettings();

            // The scan result drives everything below; SKU refresh runs first so placeholder SKUs
            // of known devices are updated before their records are read.
            List<CalreLorDevice> availableDevicesInNetwork = await TitanDiscoveryHelper.ScanForTitanDevicesAsync(10);
            await UpdateDiscoveredEquipmentSKU(availableDevicesInNetwork); // Update SKU for discovered devices if needed

            // Get all equipment that are not configured yet and not connected
            var dataReceivingDevices = await _context.EquipmentMaster
                .Where(x => x.IsConfigured == false && x.Status != EquipmentStatus.EquipmentConnected)
                .Select(x => new EquipmentDto
                {
                    EquipmentId = x.EquipmentId,
                    HWID = x.HWID,
                    Name = x.Name,
                    Description = x.Description,
                    Status = x.Status
                }).ToListAsync();

            // Used to decide whether a known device already points at this server.
            var serverStaticIp = NetworkHelper.GetStaticIPv4Address();
            var discoveredDevices = new List<EquipmentDto>();
            foreach (var device in availableDevicesInNetwork)
            {
                var existingEquipment = await GetEquipmentByHWIDAsync(device.DeviceId);
                if (existingEquipment != null)
                {
                    // check server ip and port and subscribe topic mismatch or device is not configured yet but stored in DB
                    var (currentServerIp, currentPort, currentTopic) = await TitanDiscoveryHelper.GetCurrentTitanConfiguration(device.DeviceId, device.IpAddress, device.MacAddress);
                    // Any difference in server IP, the fixed port string or the subscribe topic
                    // marks the device as mismatched and saves that status at once, even for items
                    // that are configured and connected.
                    if (currentServerIp != serverStaticIp || currentPort != "1883" || currentTopic != settings.MQTT_SUBSCRIBE_TOPIC)
                    {
                        existingEquipment.Status = EquipmentStatus.EquipmentConfigMismatch;
                        _context.Entry(existingEquipment).State = EntityState.Modified;
                        await _context.SaveChangesAsync();

                        discoveredDevices.Add(new EquipmentDto
                        {
                            EquipmentId = existingEquipment.EquipmentId,
                            HWID = existingEquipment.HWID,
                            Name = existingEquipment.Name,
                            Description = existingEquipment.Description,
                            DeviceIPAddress = device.IpAddress,
                            DeviceMacAddress = device.MacAddress,
                            Status = EquipmentStatus.EquipmentConfigMismatch
                        });
                        continue;

                    }

                    // Known but unconfigured devices are listed with their stored status and the
                    // IP and MAC address seen in the scan.
                    if (!existingEquipment.IsConfigured)
                    {
                        discoveredDevices.Add(new EquipmentDto
                        {
                            EquipmentId = existingEquipment.EquipmentId,
                            HWID = existingEquipment.HWID,
                            Name = existingEquipment.Name,
                            Description = existingEquipment.Description,
                            DeviceIPAddress = device.IpAddress,
                            DeviceMacAddress = device.MacAddress,
                            Status = existingEquipment.Status
                        });
                        continue;
                    }
                    else if (existingEquipment.Status != EquipmentStatus.EquipmentConnected)
                    {
                        discoveredDevices.Add(new EquipmentDto
                        {
                            EquipmentId = existingEquipment.EquipmentId,
                            HWID = existingEquipment.HWID,
                            Name = existingEquipment.Name,
                            Description = existingEquipment.Description,
                            DeviceIPAddress = device.IpAddress,
                            DeviceMacAddress = device.MacAddress,
                            Status = existingEquipment.Status
                        });
                        continue;
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    // Devices with no record get id 0 and empty name and description, which
                    // AddUpdateEquipment and ConnectEquipment treat as new.
                    discoveredDevices.Add(new EquipmentDto
                    {
                        EquipmentId = 0,
                        HWID = device.DeviceId,
                        Name = "",
                        Description = "",
                        DeviceIPAddress = device.IpAddress,
                        DeviceMacAddress = device.MacAddress,
                        Status = EquipmentStatus.EquipmentDiscovered
                    });
                    continue;
                }
            }

            // Unconfigured records that did not answer the scan are appended after the scanned
            // ones, without IP or MAC; their status is the value read before any mismatch update
            // above.
            dataReceivingDevices = dataReceivingDevices.Where(x => !discoveredDevices.Any(d => d.HWID == x.HWID)).ToList();
            discoveredDevices.AddRange(dataReceivingDevices);
            return discoveredDevices;
        }

        public async Task<Tuple<bool, string>> ConnectEquipment(EquipmentDto device)
        {
            // Pairing is refused without a static IPv4 address because that address is written
            // into the device as its server.
            if (!NetworkHelper.HasStaticIPv4Address())
            {
                return Tuple.Create(false, "Static IP address is required to connect new meter.");
            }

            var ipAddress = device.DeviceIPAddress;
            var hwid = device.HWID;
            var macAddress = device.DeviceMacAddress;

            var serverStaticIp = NetworkHelper.GetStaticIPv4Address();
            var settings = new UtilitySettings();

            var cmdString = GetTitanSetConfigCmd(hwid, serverStaticIp, settings.MQTT_BROKER_PORT, settings.MQTT_SUBSCRIBE_TOPIC);
            // The SKU is asked for before the configuration command is sent and is used only if
            // the pairing response is accepted.
            var skuDescription = await GetEquipmentSKUDescriptionByCMD(hwid, ipAddress, macAddress);
            var responseString = await SendCMDToTitan(hwid, ipAddress, macAddress, cmdString);
            if (responseString == null)
            {
                return Tuple.Create(false, "Failed to pair device. No response received.");
            }
            else if (responseString.Contains(hwid + ",MQTT,OK"))
            {
                var existingEquipment = await GetEquipmentByHWIDAsync(hwid);
                var isSuccess = false;
                if (existingEquipment == null)
                {
                    // A new record is stored as not yet configured with status
                    // EquipmentConfigCMDSent; it becomes configured only through a later
                    // AddUpdateEquipment call.
                    var equipment = new EquipmentDto
                    {
                        HWID = hwid,
                        DeviceSKU = skuDescription,
                        IsConfigured = false,
                        Status = EquipmentStatus.EquipmentConfigCMDSent,
                        ConfiguredIpAddress = serverStaticIp,
                        ConfiguredPort = settings.MQTT_BROKER_PORT.ToString(),
                        LastConfigUpdateDate = DateTime.Now
                    };
                    isSuccess = await Add(equipment) != null;
                }
                else
                {
                    // An SKU already known for this record is kept; only the "Titan" placeholder
                    // or an empty value is replaced.
                    if (existingEquipment.DeviceSKU == "Titan" || string.IsNullOrEmpty(existingEquipment.DeviceSKU))
                    {
                        existingEquipment.DeviceSKU = skuDescription;
                    }

                    existingEquipment.Status = EquipmentStatus.EquipmentConfigCMDSent;
                    existingEquipment.ConfiguredIpAddress = serverStaticIp;
                    existingEquipment.ConfiguredPort = settings.MQTT_BROKER_PORT.ToString();
                    existingEquipment.LastConfigUpdateDate = DateTime.Now;
                    _context.Entry(existingEquipment).State = EntityState.Modified;
                    // Marking the entity Modified makes the save write the row, so a count above
                    // zero confirms it was stored.
                    isSuccess = await _context.SaveChangesAsync() > 0;
                }


                if (!isSuccess)
                {
                    return Tuple.Create(false, "Failed to update equipment status after sending configuration command.");
                }

                return Tuple.Create(true, "Meter paired successfully.");
            }
            else
            {
                return Tuple.Create(false, "Failed to pair device. Invalid response received.");
            }
        }

        public async Task<bool> HasEquipmentSentData(string hwid)
        {
            // Checks 30 times, for i from 60 down to 2 in steps of 2, with a 2-second wait after
            // each miss, so it gives up after about 60 seconds.
            for (int i = 60; i > 0; i -= 2)
            {
                var dataEntry = await _context.EquipmentUpdatedData
                    .Include(x => x.Equipment)
                    .Where(x => x.Equipment.HWID == hwid)
                    .Select(x => new
                    {
                        EntryDate = x.EntryDate,
                        LastConfigUpdateDate = x.Equipment.LastConfigUpdateDate
                    })
                    .FirstOrDefaultAsync();

                // Data counts only if its entry date is later than the last configuration time;
                // the minimum-date placeholder from Add never passes this test.
                if (dataEntry != null && dataEntry.EntryDate > dataEntry.LastConfigUpdateDate)
                {
                    return true;
                }
                await Task.Delay(2000); // Wait for 2 seconds before checking again
            }

            return false;
        }

        public async Task<EquipmentDetailedDataDto?> GetEquipmentDetailedData(int equipmentId)
        {
            var equipment = await _context.EquipmentMaster
                .Include(x => x.UpdatedData)
                .FirstOrDefaultAsync(x => x.EquipmentId == equipmentId);

            // Missing equipment and missing companion rows both produce null, so callers cannot
            // tell the two cases apart.
            if (equipment == null || equipment.UpdatedData == null)
            {
                return null;
            }

            var dto = new EquipmentDetailedDataDto
            {
                EquipmentId = equipment.EquipmentId,
                DeviceSKU = equipment.DeviceSKU ?? string.Empty,
                HWID = equipment.HWID ?? string.Empty,
                Name = equipment.Name ?? string.Empty,
                Description = equipment.Description ?? string.Empty,
                LastUpdateTime = equipment.UpdatedData.LastUpdateTime
            };

            // Calculate Status
            var timeDifference = DateTime.Now - equipment.UpdatedData.LastUpdateTime;
            // A device is On if its last update is at most 10 minutes old; the minimum-date
            // placeholder gives a huge gap and so reads Off.
            dto.Status = timeDifference.TotalMinutes <= 10 ? "On" : "Off";

            // Deserialize UpdatedData to EnergyMeterModel
            try
            {
                // A null payload, as on a freshly added record, makes Deserialize throw; the empty
                // catch then leaves the measurement fields at their defaults while the base fields
                // above are still returned.
                var energyMeterModel = JsonSerializer.Deserialize<EnergyMeterModel>(equipment.UpdatedData.UpdatedData);
                if (energyMeterModel != null)
                {
                    dto.AnalogIP_1_Tag = energyMeterModel.AnalogIP_1.tag;
                    dto.AnalogIP_1_Value = energyMeterModel.AnalogIP_1.value;
                    dto.AnalogIP_2_Tag = energyMeterModel.AnalogIP_2.tag;
                    dto.AnalogIP_2_Value = energyMeterModel.AnalogIP_2.value;
                    dto.DI_1 = energyMeterModel.DI_1;
                    dto.DI_2 = energyMeterModel.DI_2;
                    dto.DO_1 = energyMeterModel.DO_1;
                    dto.DO_2 = energyMeterModel.DO_2;
                    dto.DI_Counter = energyMeterModel.DI_Counter;
                    // The counters are divided by 3600 and rounded to two decimals; 5400 becomes
                    // 1.5 hours and 100 becomes 0.03.
                    dto.Power_On_Run_Hours = Math.Round(energyMeterModel.HRM1_V / 3600.0, 2);
                    dto.Load_Run_Hours = Math.Round(energyMeterModel.HRM2_I / 3600.0, 2);
                    dto.DI_Based_Run_Hours = Math.Round(energyMeterModel.HRM3_DI / 3600.0, 2);
                }
            }
            catch (Exception)
            {
            }

            return dto;
        }

        public async Task<bool> UpdateDiscoveredEquipmentSKU(List<CalreLorDevice> discoveredDevices)
        {
            // The set limits the query to records whose HWID equals a scanned device id; deleted
            // rows with prefixed HWIDs do not match.
            var discoveredDeviceIds = discoveredDevices.Select(d => d.DeviceId).ToHashSet();
            var equipmentsToUpdate = await _context.EquipmentMaster
                .Where(x => discoveredDeviceIds.Contains(x.HWID))
                .ToListAsync();

            var updateCount = 0;
            foreach (var equipment in equipmentsToUpdate)
            {
                if (equipment.DeviceSKU == "Titan" || string.IsNullOrEmpty(equipment.DeviceSKU))
                {
                    var device = discoveredDevices.FirstOrDefault(d => d.DeviceId == equipment.HWID);
                    // Sends a device-info command to each matching record that still has a
                    // placeholder SKU, using the address found in the scan.
                    var detectedSku = await GetEquipmentSKUDescriptionByCMD(equipment.HWID, device.IpAddress, device.MacAddress);
                    // A "Titan" answer is the failure fallback, so it is not written and the
                    // record stays a candidate for the next scan.
                    if (detectedSku != "Titan")
                    {
                        equipment.DeviceSKU = detectedSku;
                        _context.Entry(equipment).State = EntityState.Modified;
                        updateCount++;
                    }
                }
            }
            // Short-circuiting skips the save when nothing changed, so the result is true only
            // when at least one SKU was set and rows were written.
            return updateCount > 0 && await _context.SaveChangesAsync() > 0;
        }

        private static async Task<string> GetEquipmentSKUDescriptionByCMD(string hwid, string ipAddress, string macAddress)
        {
            var cmdString = GetTitanDeviceInfoCmd(hwid);
            var responseString = await SendCMDToTitan(hwid, ipAddress, macAddress, cmdString);
            // A null response becomes an empty array, which fails the length check and falls
            // through to "Titan".
            var dataParts = responseString?.Split(',') ?? [];
            // The SKU code is taken from the fourth comma-separated field; a response such as
            // "a,b,c,2" passes 2 to GetSKUDescription, while a non-numeric fourth field returns
            // "Titan".
            if (dataParts.Length >= 4 && int.TryParse(dataParts[3], out int skuValue))
            {
                return TitanSKUVersion.GetSKUDescription(skuValue);
            }
            return "Titan"; // Default to Titan if not found or invalid format
        }

        private async Task<string> GetEquipmentSKUDescriptionByLatestData(int equipmentId)
        {
            try
            {
                // Reads the single companion row for this equipment; a missing row, null payload
                // or malformed JSON all raise an exception that the catch below turns into
                // "Titan".
                var latestData = await _context.EquipmentUpdatedData.FirstOrDefaultAsync(x => x.EquipmentId == equipmentId);
                var jsonDeserializedData = JsonSerializer.Deserialize<EnergyMeterModel>(latestData?.UpdatedData);
                return TitanSKUVersion.GetSKUDescription(jsonDeserializedData!.Device_SKU);
            }
            catch (Exception)
            {
                return "Titan";
            }
        }
    }
}
