internal enum AlarmLevel : int {
    Low = 0,
    Medium = 1,
    High = 2,
}
